/*
 * Covers depository pages: the CDSL issuer grid filter, imports of DP price, CTT and NSDL
 * transaction files, and the DP slip export. Import loads a page and posts a file through its
 * upload field together with any extra fields, then returns the same session. Results are checked
 * in the page and by counting stored rows through Scalar. Several tests require the upload folder
 * to be empty after successful and failed imports alike.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Xunit;

public class DepositoryTests
{
    /// <summary>
    /// Runs one query on its own connection and returns the first column of the first row.
    /// </summary>
    static object Scalar(string sql)
    {
        using (var con = new SqlConnection("Data Source=127.0.0.1,14330;User ID=t;Password=t;Encrypt=false")) { con.Open(); return new SqlCommand(sql, con).ExecuteScalar(); }
    }

    /// <summary>
    /// With fields null, only the page's own form values and the file are posted.
    /// </summary>
    static Site Import(Site site, string page, string fileField, string name, string content, Dictionary<string, string> fields = null)
    {
        site.Get("management/" + page);
        site.Post(fields ?? new Dictionary<string, string>(), fileField, name, content);
        return site;
    }

    [Fact]
    public void IssuersFilterRowNarrowsAndAllClearsIt()
    {
        var site = Site.SignedIn();
        site.Get("management/cdslIssur.aspx");
        Assert.Equal(new[] { "Infosys Ltd", "ITC Ltd", "Reliance Industries Ltd" }, site.Rows("gridProduct").Select(r => r[1]));
        // The custom command s shows the filter row, which is marked by dxgvFilter in the new
        // markup. The lower-case filter text inf still keeps the one matching issuer.
        site.GridCommand("gridProduct", "CUSTOM|s");
        Assert.Contains("dxgvFilter", site.Html);
        site.GridCommand("gridProduct", "FILTER|Issuer_Name|inf");
        Assert.Equal("Infosys Ltd", Assert.Single(site.Rows("gridProduct"))[1]);
        // All clears the filter and brings back the three issuers.
        site.GridCommand("gridProduct", "CUSTOM|All");
        Assert.Equal(3, site.Rows("gridProduct").Count);
    }

    [Fact]
    public void DpPriceFileIsStoredUnlessItsMonthIsBilled()
    {
        // Signs in with segment 9 instead of the default 2.
        var site = Site.SignedIn("1", "9");
        var save = new Dictionary<string, string> { { "BtnSave", "Import" } };
        // The first line is a header and the rest are ISIN~date~price lines. Both prices are above
        // 1500, so a count of 2 shows both were stored.
        Import(site, "cdslDPPrice.aspx", "OFDSelectFile", "dp.txt", "14122026~CDSL~2\r\nINE002A01018~14122026~2450.50\r\nINE009A01021~14122026~1520.25\r\n", save);
        Assert.Contains("File dp.txt Successfully Updated", site.Text);
        Assert.Equal(2L, Scalar("select count(*) from Trans_DPPrice where DPPrice_ISIN like 'INE00%' and DPPrice_Price > 1500"));
        // A file dated in November, whose bill is already done, is refused, and its price 2400 is
        // not stored.
        Import(site, "cdslDPPrice.aspx", "OFDSelectFile", "nov.txt", "30112026~CDSL~1\nINE002A01018~30112026~2400\n", save);
        Assert.Contains("November month bill already done.", site.Text);
        Assert.Equal(0L, Scalar("select count(*) from Trans_DPPrice where DPPrice_Price = 2400"));
        // A file that does not follow the layout reports an import error. The upload folder must
        // be empty after all three imports.
        Import(site, "cdslDPPrice.aspx", "OFDSelectFile", "bad.txt", "price list\nINE002A01018\n", save);
        Assert.Contains("Error importing. Please try again", site.Text);
        Assert.Empty(Directory.GetFiles("../../src/Upload"));
    }

    [Fact]
    public void CttFileIsStoredAndAnEmptyOneRefused()
    {
        // The rows hold date, client and amount. Their amounts, 125.50 and 80.25, sum to 205.75
        // under company COM001 and segment 2.
        var site = Import(Site.SignedIn(), "ImportCTT_BSECOMM.aspx", "MarketStatsSelectFile", "ctt.csv", "TradeDate,ClientCode,CTTAmount\n2026-12-10,A001,125.50\n2026-12-10,B002,80.25\n",
            new Dictionary<string, string> { { "BtnSave", "Import" } });
        Assert.Contains("alert('CTT File Imported Successfully!')", site.Html);
        Assert.Equal(205.75, Scalar("select sum(CTT_Amount) from Trans_CTT_BSECOMM where CTT_CompanyID = 'COM001' and CTT_SegmentID = 2"));
        // An empty file is refused with an alert.
        Import(site, "ImportCTT_BSECOMM.aspx", "MarketStatsSelectFile", "empty.csv", "", new Dictionary<string, string> { { "BtnSave", "Import" } });
        Assert.Contains("alert('Selected File Cannot Be Blank!')", site.Html);
        // A non-numeric amount brings the SQL conversion error into an alert. The table must still
        // hold only the two earlier rows.
        Import(site, "ImportCTT_BSECOMM.aspx", "MarketStatsSelectFile", "bad.csv", "TradeDate,ClientCode,CTTAmount\n2026-12-10,A001,abc\n", new Dictionary<string, string> { { "BtnSave", "Import" } });
        Assert.Contains("alert(\"Error converting data type varchar to numeric.", site.Html);
        Assert.Empty(Directory.GetFiles("../../src/Upload"));
        Assert.Equal(2L, Scalar("select count(*) from Trans_CTT_BSECOMM"));
    }

    [Fact]
    public void NsdlFileOfTheChosenVersionIsImported()
    {
        // Two tilde-separated records whose third fields, 100 and 25, are the quantities summed
        // later to 125.
        const string file = "IN30012345678901~INE002A01018~100~2026-12-10~Credit\nIN30012345678902~INE009A01021~25~2026-12-11~Debit\n";
        var site = Site.SignedIn();
        // The same content posted as version 2 fails with an alert naming that version.
        Import(site, "frmImportNsdlTransactions.aspx", "FileUpload1", "n.txt", file, new Dictionary<string, string> { { "btnImport", "Import" }, { "ddlVersion", "2" } });
        Assert.Contains("alert('The file does not fit version 2.", site.Html);
        // With abc in place of 25, version 1 fails on conversion and no row is left in the table.
        Import(site, "frmImportNsdlTransactions.aspx", "FileUpload1", "q.txt", file.Replace("~25~", "~abc~"), new Dictionary<string, string> { { "btnImport", "Import" }, { "ddlVersion", "1" } });
        Assert.Contains("alert('The file does not fit version 1. Error converting data type varchar to numeric.');", site.Html);
        Assert.Equal(0L, Scalar("select count(*) from Trans_NsdlTransactions"));
        // Imported as version 1, both quantities are stored against user 1.
        Import(site, "frmImportNsdlTransactions.aspx", "FileUpload1", "n.txt", file, new Dictionary<string, string> { { "btnImport", "Import" }, { "ddlVersion", "1" } });
        Assert.Contains("File n.txt has been imported successfully.", site.Text);
        Assert.Equal(125.0, System.Convert.ToDouble(Scalar("select sum(NsdlTrans_Quantity) from Trans_NsdlTransactions where NsdlTrans_CreateUser = 1")));
        site.Get("management/frmImportNsdlTransactions.aspx");
        // Posting Import with no file attached asks the user to select one.
        site.Post(new Dictionary<string, string> { { "btnImport", "Import" } });
        Assert.Contains("Please select a file to import...", site.Text);
    }

    [Fact]
    public void SlipExportsToExcelAndPdf()
    {
        var site = Site.SignedIn();
        // E exports Excel and P exports PDF. Each download is saved to the temp folder and turned
        // into text before searching.
        foreach (var to in new[] { "E", "P" })
        {
            site.Get("management/DPSlipsQBRExortToExcelFrame.aspx?dp=12034500&slipno=S1001&segment=3&sliptype=Offline&ExportTo=" + to);
            string file = Path.Combine(Path.GetTempPath(), site.FileName);
            File.WriteAllBytes(file, site.Bytes);
            string text = to == "E" ? Tool.XlsText(file) : Tool.Run("pdftotext", file + " -");
            foreach (var expected in new[] { "Sunrise Securities Ltd[2]", "DP Instruction Slip Entry Detail", "Client Name[ID].", "INE009A01021", "09 Dec 2026", "End Of Report" })
                Assert.Contains(expected, text);
            Assert.DoesNotContain("Bina", text);
        }
    }
}
