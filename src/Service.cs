/*
 * Defines the XML storage helper and the service contract for an exam service. Xu_ly_luu_tru loads
 * a whole XML file and returns its root element, runs XPath queries under that root, and writes
 * the root's owning document back to disk. Tich_hop attaches each question's PNG image from the
 * Media folder as a Base64 attribute before the caller saves.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Web;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Thi_B2_Service
{
    /// <summary>
    /// Carries one exam element as a data member across the service boundary.
    /// </summary>
    [DataContract]
    public class DeThi
    {
         [DataMember]
        public XmlElement De_Thi;
    }
    public class Xu_ly_luu_tru
    {
         public List<XmlElement> Doc_Danh_sach_Nut(string Ten, XmlElement Nut_Cha, string Dieu_kien)
        {
            List<XmlElement> Lst = new List<XmlElement>();
            // The leading // starts the search at the root of the document that owns Nut_Cha, not
            // at Nut_Cha itself, so matches elsewhere in that document are returned too; Dieu_kien
            // is appended verbatim, for example a predicate such as [@ID = 3].
            XmlNodeList _xnLst = Nut_Cha.SelectNodes("//" + Ten + Dieu_kien);
            foreach (XmlElement ele in _xnLst)
            {
                Lst.Add(ele);
            }
            return Lst;
        }
        public void Ghi_moi_Nut(XmlElement Nut, XmlElement Nut_Cha)
        {
        }
        public void Cap_nhat_Nut(XmlElement Nut)
        {
        }
        public void Xoa_Nut(XmlElement Nut)
        {
        }
        public System.Xml.XmlElement Doc_goc(string Duong_dan_Xml)
        {
            System.Xml.XmlElement _Goc = null;
            System.Xml.XmlDocument _XmlDoc = new System.Xml.XmlDocument();
            try
            {
                // Load failures are written to the console and rethrown, so a failed load reaches
                // the caller as the original exception rather than a null root.
                _XmlDoc.Load(Duong_dan_Xml);
                _Goc = _XmlDoc.DocumentElement;                

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
            return _Goc;
        }
        public void Ghi_goc(string Duong_dan_Xml, System.Xml.XmlElement Goc)
        {
            try
            {
                // Saves the whole owning document, not only Goc, so every edit made anywhere under
                // the loaded root is written.
                System.Xml.XmlDocument _XmlDoc = Goc.OwnerDocument;                
                _XmlDoc.Save(Duong_dan_Xml);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }

         }
        public void Tich_hop_hinh_nut(System.Xml.XmlElement Nut)
        {
            string _Thu_muc = System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath +"\\Media";
            // The image is expected at Media\<ID>.png under the application folder; a node with no
            // such file is left unchanged.
            string _Duong_dan = _Thu_muc + "\\" + Nut.GetAttribute("ID") + ".png";
            byte[] _Hinh = null;
            if (System.IO.File.Exists(_Duong_dan)) _Hinh = System.IO.File.ReadAllBytes(_Duong_dan);
            if (_Hinh != null)
            {
                string _Chuoi = Convert.ToBase64String(_Hinh);
                // Overwrites any earlier Hinh value on the node.
                Nut.SetAttribute("Hinh", _Chuoi);
            }
           
        }
        public void Tich_hop(List<System.Xml.XmlElement> Lst)
        {
            foreach(System.Xml.XmlElement _Nut in Lst)
            {
                Tich_hop_hinh_nut(_Nut);
            }
        }
    }
    /// <summary>
    /// Operations exposed by the service; XML elements and lists of them are passed directly as
    /// parameters and results.
    /// </summary>
    [ServiceContract]
    public interface IService1
    {

        [OperationContract]
        void Ghi_Nhan_So_Lan_Sai(string xmlBoDe);

        [OperationContract]
        string stringxml(string XmlFileName);

        [OperationContract]
        string GetXMLAsString(string fileName);

        [OperationContract]
        string Load_De_Thi();
        [OperationContract]
        string FirstNode();
        [OperationContract]
        void Tao_Hinh_Nut_De_Thi();

        [OperationContract]
        string Noi_dung_cau_hoi(int STTCauHoi);

        [OperationContract]
        bool Kiem_Tra_Tra_Loi_Dung(XmlElement Nut_Cau_Hoi,List<XmlElement> Dap_An);

        [OperationContract]
        void Tao_De_Thi_Ngau_Nhien();

        [OperationContract]
        void Ghi_Nhan_So_Lan_Tra_Loi_Sai(XmlElement Nut_Cau_Hoi);

        [OperationContract]
         List<XmlElement> Lst_Dap_An_Cau_Hoi(XmlElement Nut_Cau_Hoi);
    }
}
