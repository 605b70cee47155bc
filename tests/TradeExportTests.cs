/*
 * Integration tests for the trade export page: one drives the client, branch and group pickers
 * through page callbacks and the list handler; the other posts export requests for a segment and
 * day and unpacks the zipped CSV files.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

public class TradeExportTests
{
    static Dictionary<string, string> Export(Dictionary<string, string> choice, string segment = "2", string day = "10-12-2026")
    {
        var site = Site.SignedIn("1", segment);
        site.Get("management/Export_Trades.aspx");
        site.Post(new Dictionary<string, string>(choice) { { "DtFrom", day }, { "DtTo", day }, { "btnExport", "Export" } });
        // With no content disposition, no file came back, so the page HTML is returned under
        // "page" for checks such as the no-record alert.
        if (site.Response.Content.Headers.ContentDisposition == null) return new Dictionary<string, string> { { "page", site.Html } };
        using (var zip = new ZipArchive(new MemoryStream(site.Bytes)))
            return zip.Entries.ToDictionary(e => e.Name, e => new StreamReader(e.Open()).ReadToEnd());
    }

    [Fact]
    public void PickersGiveTheListQueryAndTheIds()
    {
        var site = Site.SignedIn();
        site.Get("management/Export_Trades.aspx");
        string query = site.Callback("__Page", "CallAjax-Client");
        Assert.StartsWith("AjaxQuery~ tbl_master_contact", query);
        // Substring(10) drops the "AjaxQuery~" prefix, so the handler gets the bare query;
        // searching "b" yields one "code;name" line.
        site.Get("ListHandler.ashx?text=b&query=" + System.Uri.EscapeDataString(query.Substring(10)));
        Assert.Equal("CL0002;Bina  Roy [B002]\n", site.Html);
        site.Get("management/Export_Trades.aspx");
        // Picked "id;label" pairs reduce to ids: branch ids stay bare, client codes come back
        // quoted.
        Assert.Equal("Branch~1,2", site.Callback("__Page", "Branch~1;Head Office [HO],2;Kolkata [KOL]"));
        Assert.Equal("Client~'CL0001','CL0003'", site.Callback("__Page", "Client~CL0001;Amit,CL0003;Chetan"));
        // The group query callback is checked after posting a group type.
        site.Post(new Dictionary<string, string> { { "ddlGroup", "1" }, { "btnhide", "Group Types" } });
        Assert.StartsWith("AjaxQuery~ tbl_master_groupMaster", site.Callback("__Page", "CallAjax-Group", new Dictionary<string, string> { { "ddlgrouptype", "Family" } }));
    }

    [Fact]
    public void ExportsTheDaysTradesZipped()
    {
        var files = Export(new Dictionary<string, string>());
        var lines = files["Trades_20261210.csv"].Trim().Split('\n');
        Assert.Equal(new[] { "TradeDate,TradeNo,ClientCode,Symbol,BuySell,Quantity,Price", "10-12-2026,T1001,A001,NIFTY26DECFUT,B,75,24500" }, lines.Take(2).Select(l => l.Trim()));
        // A header plus three trade rows once the trailing newline is trimmed.
        Assert.Equal(4, lines.Length);
        // Separate files give one CSV per client, named code_yyyyMMdd.
        Assert.Equal(new[] { "CL0001_20261210.csv", "CL0002_20261210.csv" }, Export(new Dictionary<string, string> { { "ChkForSeparateFiles", "on" } }).Keys.OrderBy(k => k));
        // Excepting branch 1 drops client A001's trade.
        Assert.DoesNotContain("A001", Export(new Dictionary<string, string> { { "bc", "rdbranchclientExcepted" }, { "HiddenField_Branch", "1" } })["Trades_20261210.csv"]);
        // Segments 5 and 4 give pipe-separated rows instead of commas.
        Assert.Contains("10-12-2026|T2001|B002|GOLDM|B|10|61200", Export(new Dictionary<string, string>(), "5")["Trades_20261210.csv"]);
        Assert.Contains("10-12-2026|T3001|C003|CRUDEOIL|S|2|6150", Export(new Dictionary<string, string>(), "4")["Trades_20261210.csv"]);
        Assert.Contains("NoRecordAlert();", Export(new Dictionary<string, string>(), "2", "12-12-2026")["page"]);
    }
}
