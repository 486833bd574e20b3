/*
 * Shared element names and file names the service uses to find questions, answers and exam files.
 */
using System.ServiceModel;

namespace Thi_B2_Service
{
    public class NameNode
    {
        public static string CauHoi = "CAU_HOI";
        public static string DapAn = "DAP_AN";
        public static string TenFileDeThi = "De_thi.xml";
        public static string TenFileBoDeThi = "Bo_De_Thi_B2.xml";  
    }
}
