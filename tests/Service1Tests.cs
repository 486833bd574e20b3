/*
 * Tests a service that draws exams from an XML question bank, reads files, checks answers and
 * records wrong-answer counts. The constructor gives every test its own folder and a 450-question
 * bank, and Dispose removes that folder afterwards. The static helpers build question markup,
 * parse strings into elements and collect ID attributes, so each expected value is rebuilt from
 * the same templates the bank was written with.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Thi_B2_Service;
using Xunit;

// One class: the service's paths fall to the current folder, which every test sets to a fresh one.
public class Service1Tests : IDisposable
{
    /// <summary>
    /// A new GUID names the folder, so each test instance gets its own folder.
    /// </summary>
    readonly string thuMuc = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    readonly Service1 sv = new Service1();

    public Service1Tests()
    {
        Directory.CreateDirectory(thuMuc);
        Directory.SetCurrentDirectory(thuMuc);
        // The bank holds questions with IDs 1 to 450, in that order.
        File.WriteAllText(NameNode.TenFileBoDeThi, Bank(450));
    }

    public void Dispose()
    {
        // Makes the temp root current before the folder and everything in it are deleted.
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(thuMuc, true);
    }

    /// <summary>
    /// For example, CauHoi(7) gives ID 7, STT 1007, and answers 1 and 3 true with answer 2 false.
    /// </summary>
    static string CauHoi(int i) => $"<CAU_HOI ID=\"{i}\" STT=\"{i + 1000}\"><DAP_AN ID=\"1\" Dung=\"True\" />"
        + "<DAP_AN ID=\"2\" Dung=\"False\" /><DAP_AN ID=\"3\" Dung=\"True\" /></CAU_HOI>";

    static string Bank(int n) => "<BO_DE_THI>" + string.Concat(Enumerable.Range(1, n).Select(CauHoi)) + "</BO_DE_THI>";

    static XmlElement Nut(string xml)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);
        return doc.DocumentElement;
    }

    static List<string> IDs(XmlNode goc, string xpath) =>
        goc.SelectNodes(xpath).Cast<XmlElement>().Select(e => e.GetAttribute("ID")).ToList();

    [Fact]
    public void Load_De_Thi_draws_30_distinct_bank_questions_and_saves_them()
    {
        XmlElement deThi = Nut(sv.Load_De_Thi());
        List<string> ids = IDs(deThi, "CAU_HOI");
        Assert.Equal(30, ids.Distinct().Count());
        foreach (XmlElement e in deThi.ChildNodes)
            Assert.Equal(CauHoi(int.Parse(e.GetAttribute("ID"))), e.OuterXml);
        Assert.Equal(deThi.OuterXml, Nut(File.ReadAllText(NameNode.TenFileDeThi)).OuterXml);
        // Forty concurrent draws must each still give 30 distinct questions.
        Parallel.For(0, 40, i => Assert.Equal(30, IDs(Nut(sv.Load_De_Thi()), "CAU_HOI").Distinct().Count()));
        // Across 300 draws the last ID, 450, must come up at least once, so drawing reaches the
        // bank's end.
        Assert.Contains("450", Enumerable.Range(0, 300).SelectMany(i => IDs(Nut(sv.Load_De_Thi()), "CAU_HOI")));
    }

    [Fact]
    public void GetXMLAsString_reads_files_inside_the_folder_only()
    {
        Assert.Equal(Bank(450), sv.GetXMLAsString(NameNode.TenFileBoDeThi));
        // A relative path that climbs out of the folder must be refused.
        Assert.Throws<ArgumentException>(() => sv.GetXMLAsString("../x.xml"));
    }

    [Fact]
    public void Noi_dung_cau_hoi_gives_the_STT_of_a_drawn_question()
    {
        sv.Tao_De_Thi_Ngau_Nhien();
        int id = int.Parse(IDs(Nut(File.ReadAllText(NameNode.TenFileDeThi)), "CAU_HOI")[0]);
        // The STT is always the ID plus 1000, so a drawn ID of 12 must give "1012".
        Assert.Equal((id + 1000).ToString(), sv.Noi_dung_cau_hoi(id));
    }

    [Fact]
    public void Ghi_Nhan_So_Lan_Sai_saves_the_bank_sent_in()
    {
        string boDe = Bank(3).Replace("<CAU_HOI ID=\"2\"", "<CAU_HOI So_Lan_Sai=\"4\" ID=\"2\"");
        sv.Ghi_Nhan_So_Lan_Sai(boDe);
        Assert.Equal(boDe, Nut(File.ReadAllText(NameNode.TenFileBoDeThi)).OuterXml);
        // The saved file must keep only the root element and drop the declaration and the comment.
        sv.Ghi_Nhan_So_Lan_Sai("<?xml version=\"1.0\"?><!-- B2 -->" + Bank(2));
        Assert.Equal(Bank(2), Nut(File.ReadAllText(NameNode.TenFileBoDeThi)).OuterXml);
        File.Delete(NameNode.TenFileBoDeThi);
        // A folder with the bank's name makes the write fail, and the exception must reach the
        // caller.
        Directory.CreateDirectory(NameNode.TenFileBoDeThi);
        Assert.Throws<UnauthorizedAccessException>(() => sv.Ghi_Nhan_So_Lan_Sai(boDe));
    }

    [Fact]
    public void FirstNode_gives_the_first_question_with_its_answers()
    {
        Assert.Equal(CauHoi(1), sv.FirstNode());
    }

    [Fact]
    public void Lst_Dap_An_Cau_Hoi_gives_the_question_answers()
    {
        Assert.Equal(new[] { "1", "2", "3" }, sv.Lst_Dap_An_Cau_Hoi(Nut(CauHoi(7))).Select(e => e.GetAttribute("ID")));
    }

    [Fact]
    public void Kiem_Tra_Tra_Loi_Dung_wants_exactly_the_right_answers()
    {
        XmlElement cauHoi = Nut(CauHoi(7));
        Func<string, bool> chon = ids => sv.Kiem_Tra_Tra_Loi_Dung(cauHoi,
            cauHoi.ChildNodes.Cast<XmlElement>().Where(e => ids.Contains(e.GetAttribute("ID"))).ToList());
        // The characters of "13" pick the two true answers, "1" leaves out answer 3, and "123"
        // adds the false answer 2.
        Assert.True(chon("13"));
        Assert.False(chon("1"));
        Assert.False(chon("123"));
    }

    [Fact]
    public void Ghi_Nhan_So_Lan_Tra_Loi_Sai_counts_in_the_saved_bank()
    {
        // Two calls on question 7 must leave So_Lan_Sai at 2 on that question only.
        sv.Ghi_Nhan_So_Lan_Tra_Loi_Sai(Nut(CauHoi(7)));
        sv.Ghi_Nhan_So_Lan_Tra_Loi_Sai(Nut(CauHoi(7)));
        XmlElement boDe = Nut(File.ReadAllText(NameNode.TenFileBoDeThi));
        Assert.Equal(new[] { "7" }, IDs(boDe, "CAU_HOI[@So_Lan_Sai]"));
        Assert.Equal("2", ((XmlElement)boDe.SelectSingleNode("CAU_HOI[@ID=7]")).GetAttribute("So_Lan_Sai"));
    }

    [Fact]
    public void Tao_Hinh_Nut_De_Thi_puts_pictures_into_the_exam()
    {
        sv.Tao_De_Thi_Ngau_Nhien();
        List<string> ids = IDs(Nut(File.ReadAllText(NameNode.TenFileDeThi)), "CAU_HOI");
        byte[] hinh = { 137, 80, 78, 71, 1, 2, 3 };
        // The picture file takes its name from the first drawn ID.
        File.WriteAllBytes("\\Media\\" + ids[0] + ".png", hinh);
        sv.Tao_Hinh_Nut_De_Thi();
        XmlNodeList cauHoi = Nut(File.ReadAllText(NameNode.TenFileDeThi)).ChildNodes;
        Assert.Equal(Convert.ToBase64String(hinh), ((XmlElement)cauHoi[0]).GetAttribute("Hinh"));
        // The second question has no picture file, so it gets no Hinh attribute.
        Assert.False(((XmlElement)cauHoi[1]).HasAttribute("Hinh"));
    }
}
