/*
 * Implements the exam service over two XML files in the application folder: the question bank and
 * the generated exam. Tao_De_Thi_Ngau_Nhien copies thirty randomly chosen bank questions into a
 * new exam file, and Load_De_Thi regenerates that file and returns it as text. Other operations
 * read questions, compare submitted answers with those marked correct, and increment per-question
 * error counts in the bank. Each operation reloads its file from disk and saves it back, so no XML
 * is kept between calls. The static lock guards only exam generation and reading.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Web;
using System.IO;
using System.Xml;


namespace Thi_B2_Service
{
    public class Service1 : IService1
    {
        /// <summary>
        /// Static so every service instance shares one lock over the exam file.
        /// </summary>
        static readonly object Khoa_De_Thi = new object();
        public void Ghi_Nhan_So_Lan_Sai(string xmlBoDe)
        {
            Xu_ly_luu_tru Xl = new Xu_ly_luu_tru();
            System.Xml.XmlDocument _XmlDoc = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the incoming text are not
            // fetched.
            _XmlDoc.XmlResolver = null;
            _XmlDoc.LoadXml(xmlBoDe);
            XmlElement goc = _XmlDoc.DocumentElement;
            // Replaces the entire question bank file with the submitted document.
            Xl.Ghi_goc(stringxml(NameNode.TenFileBoDeThi), goc);
        }
        public string GetXMLAsString(string fileName)
        {
            string duongDan = stringxml(fileName);
            // GetFullPath resolves segments such as .. before the prefix check, so a name that
            // climbs out of the application folder is rejected.
            if (!NamTrongThuMucUngDung(duongDan))
            {
                throw new ArgumentException("File name must refer to a file inside the application folder.", "fileName");
            }
            Xu_ly_luu_tru Xl = new Xu_ly_luu_tru();
            XmlElement xmlEle = Xl.Doc_goc(duongDan);
            StringWriter strWriter = new System.IO.StringWriter();
            XmlTextWriter tw = new XmlTextWriter(strWriter);
            xmlEle.OwnerDocument.WriteTo(tw);
            return strWriter.ToString();

        }
        public string Load_De_Thi()
        {
            // Holding the lock across generation and reading means a concurrent call cannot
            // rewrite the exam between the save and the read; the nested lock in
            // Tao_De_Thi_Ngau_Nhien is re-entered by the same thread.
            lock (Khoa_De_Thi)
            {
                Tao_De_Thi_Ngau_Nhien();
                return GetXMLAsString(NameNode.TenFileDeThi);
            }
        }
        public string FirstNode()
        {
            Xu_ly_luu_tru Xl = new Xu_ly_luu_tru();
            XmlElement goc = Xl.Doc_goc(stringxml(NameNode.TenFileBoDeThi));
            return ((XmlElement)goc.FirstChild).OuterXml;
        }
        public string Noi_dung_cau_hoi(int STTCauHoi)
        {
            Xu_ly_luu_tru Xl = new Xu_ly_luu_tru();
            XmlElement goc = Xl.Doc_goc(stringxml(NameNode.TenFileDeThi));
            // SelectSingleNode returns null when no question has this ID, so the Attributes access
            // then throws a NullReferenceException.
            return goc.SelectSingleNode("//" + NameNode.CauHoi + "[@ID = " + STTCauHoi.ToString() + "]").Attributes["STT"].Value;
        }

        /// <summary>
        /// Compares answer IDs as a multiset: each submitted ID must remove one correct ID and none
        /// may remain; with correct IDs {2,4}, submitting {2} leaves 4 and submitting {2,4,5} fails
        /// on 5, so both return false.
        /// </summary>
        public bool Kiem_Tra_Tra_Loi_Dung(XmlElement Nut_Cau_Hoi, List<XmlElement> Dap_An)
        {
            bool Kiem_Tra = true;
            List<string> Dung = new List<string>();
            // Lst_Dap_An_Cau_Hoi searches the whole document that owns Nut_Cau_Hoi, so answers
            // outside that question are counted too.
            foreach (XmlElement _Nut in Lst_Dap_An_Cau_Hoi(Nut_Cau_Hoi))
            {
                if (_Nut.GetAttribute("Dung") == "True") Dung.Add(_Nut.GetAttribute("ID"));
            }
            foreach (XmlElement _Nut in Dap_An)
            {
                if (!Dung.Remove(_Nut.GetAttribute("ID"))) Kiem_Tra = false;
            }
            if (Dung.Count > 0) Kiem_Tra = false;
            return Kiem_Tra;
        }

        bool KiemTraTonTai(List<int> Lst, int n)
        {
            for (int i = 0; i < Lst.Count; i++)
            {
                if (Lst[i] == n) return true;
            }
            return false;
        }

        /// <summary>
        /// Picks thirty distinct question IDs, each in 1..450 because Next excludes its upper
        /// bound, and expects the bank to hold a CAU_HOI for every ID drawn.
        /// </summary>
        public void Tao_De_Thi_Ngau_Nhien()
        {
            XmlDocument Xml_doc_de_thi = new XmlDocument();
            XmlElement De_thi;
            De_thi = Xml_doc_de_thi.CreateElement("DE_THI");
            Xu_ly_luu_tru Xl = new Xu_ly_luu_tru();
            System.Xml.XmlElement goc;
            goc = Xl.Doc_goc(stringxml(NameNode.TenFileBoDeThi));
            List<int> Lst = new List<int>();
            for (int i = 1; i < 31; i++)
            {
                Random rd = new Random();
                int n = rd.Next(1, 451);
                // Redraws until the ID is unused, keeping the thirty questions distinct.
                while (KiemTraTonTai(Lst, n))
                {
                    n = rd.Next(1, 451);
                }
                Lst.Add(n);
                XmlNode Cau_hoi = goc.SelectSingleNode("//" + NameNode.CauHoi + "[@ID = " + n.ToString() + "]");
                // Deep-imports the question so it and its answers can belong to the new exam
                // document.
                XmlNode importNode = Xml_doc_de_thi.ImportNode(Cau_hoi, true);
                De_thi.AppendChild(importNode);
            }
            Xml_doc_de_thi.AppendChild(De_thi);
            lock (Khoa_De_Thi) Xml_doc_de_thi.Save(stringxml(NameNode.TenFileDeThi));
        }
      
        private static bool NamTrongThuMucUngDung(string duongDan)
        {
            string goc = System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath;
            string thuMuc = Path.GetFullPath(string.IsNullOrEmpty(goc) ? "." : goc);
            // The trailing separator stops a sibling folder sharing the prefix, such as C:\App2
            // against C:\App, from passing.
            if (!thuMuc.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                thuMuc += Path.DirectorySeparatorChar;
            }
            string day = Path.GetFullPath(duongDan);
            return day.StartsWith(thuMuc, StringComparison.OrdinalIgnoreCase);
        }

        public string stringxml(string XmlFileName)
        {
            // Plain concatenation with no separator added, so the name is taken relative to the
            // application root.
            return System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath + XmlFileName;
        }
        public void Ghi_Nhan_So_Lan_Tra_Loi_Sai(XmlElement Nut_Cau_Hoi)
        {
            Xu_ly_luu_tru Xl = new Xu_ly_luu_tru();
            System.Xml.XmlElement goc;
            goc = Xl.Doc_goc(stringxml(NameNode.TenFileBoDeThi));
            List<XmlElement> Lst = Xl.Doc_Danh_sach_Nut(NameNode.CauHoi, goc, "");
            foreach (XmlElement _Nut in Lst)
            {
                if (_Nut.GetAttribute("ID") != Nut_Cau_Hoi.GetAttribute("ID")) continue;
                int So_Lan_Sai;
                // A missing or non-numeric count parses to 0, so the first wrong answer stores 1.
                int.TryParse(_Nut.GetAttribute("So_Lan_Sai"), out So_Lan_Sai);
                _Nut.SetAttribute("So_Lan_Sai", (So_Lan_Sai + 1).ToString());
            }
            // Every bank question whose ID matches is incremented before the whole bank is saved.
            Xl.Ghi_goc(stringxml(NameNode.TenFileBoDeThi), goc);
        }
        public List<XmlElement> Lst_Dap_An_Cau_Hoi(XmlElement Nut_Cau_Hoi)
        {
            Xu_ly_luu_tru Xl = new Xu_ly_luu_tru();
            return Xl.Doc_Danh_sach_Nut(NameNode.DapAn, Nut_Cau_Hoi, "");
        }
        public void Tao_Hinh_Nut_De_Thi()
        {
            Xu_ly_luu_tru Xl = new Xu_ly_luu_tru();
            System.Xml.XmlElement goc;
            goc = Xl.Doc_goc(stringxml(NameNode.TenFileDeThi));
            // Embeds each exam question's image and writes the exam file back with those
            // attributes.
            Xl.Tich_hop(Xl.Doc_Danh_sach_Nut(NameNode.CauHoi, goc, ""));
            Xl.Ghi_goc(stringxml(NameNode.TenFileDeThi), goc);
        }
    }
}
