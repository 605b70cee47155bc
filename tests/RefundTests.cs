/*
 * Tests the excess margin refund authorization page: its picker callbacks, the group type list,
 * and the refund grid filtered by date, branch, client and group. It also covers the authorize and
 * export actions. Show signs in and loads the page. When a group type is chosen, it first posts
 * Group Types so the dropdown has options, then posts Show with the date. Clients reads the third
 * cell of each grid row.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class RefundTests
{
    static Site Show(Dictionary<string, string> choice, string date = "10-12-2026")
    {
        var site = Site.SignedIn();
        site.Get("management/AuthorizeExcessMarginRefund.aspx");
        // The group type list fills only after Group Types is posted, so this post must come
        // before the one choosing from it.
        if (choice.ContainsKey("ddlgrouptype")) site.Post(new Dictionary<string, string> { { "ddlGroup", "1" }, { "btnhide", "Group Types" } });
        site.Post(new Dictionary<string, string>(choice) { { "QuaterlyDate", date }, { "btnshow", "Show" } });
        return site;
    }

    static string[] Clients(Site site) { return site.Rows("grdAuthorized").Select(r => r[2]).ToArray(); }

    [Fact]
    public void PickersGiveQuotedClientIdsAndGroupTypes()
    {
        var site = Site.SignedIn();
        site.Get("management/AuthorizeExcessMarginRefund.aspx");
        // The client callback returns quoted ids joined by commas and drops the names. The branch
        // callback returns bare ids.
        Assert.Equal("Clients~'CL0001','CL0002'", site.Callback("__Page", "Clients~CL0001;Amit Sharma [A001],CL0002;Bina Roy [B002]"));
        Assert.Equal("Branch~1,3", site.Callback("__Page", "Branch~1;Head Office [HO],3;Mumbai [MUM]"));
        site.Post(new Dictionary<string, string> { { "ddlGroup", "1" }, { "btnhide", "Group Types" } });
        Assert.Contains("<option value=\"Family\">Family</option>", site.Html);
    }

    [Fact]
    public void ShowsTheRefundsOfTheDateAndSelection()
    {
        var all = Show(new Dictionary<string, string>());
        Assert.Equal(new[] { "CL0001", "CL0002", "CL0003", "CL0004" }, Clients(all));
        Assert.Contains("Release From : 10-Dec-2026", all.Text);
        Assert.Equal(new[] { "CL0002", "CL0004" }, Clients(Show(new Dictionary<string, string> { { "branch", "rdbranchSelected" }, { "HiddenField_Branch", "2" } })));
        Assert.Equal(new[] { "CL0001" }, Clients(Show(new Dictionary<string, string> { { "client", "rdbClientSelected" }, { "HiddenField_Client", "'CL0001'" } })));
        Assert.Equal(new[] { "CL0001", "CL0003" }, Clients(Show(new Dictionary<string, string> { { "ddlGroup", "1" }, { "ddlgrouptype", "Family" } })));
        // For 11-12-2026 the page answers with a call to FnGenerate(1) instead.
        Assert.Contains("FnGenerate(1);", Show(new Dictionary<string, string>(), "11-12-2026").Html);
    }

    [Fact]
    public void AuthorizesTheTickedRowsAndExports()
    {
        var site = Show(new Dictionary<string, string>());
        var boxes = Regex.Matches(site.Html, "name=\"([^\"]*chkSelected)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        // Four rows show but only three carry a checkbox.
        Assert.Equal(3, boxes.Count);
        var page = site.Html;
        // Ticking the first two boxes authorizes CL0001 and CL0002, as the later status check
        // shows.
        site.Post(new Dictionary<string, string> { { boxes[0], "on" }, { boxes[1], "on" }, { "btnAuthorize1", "Authorize" } });
        Assert.Contains("alertstatus('Processing Successfully !!');", site.Html);
        // Html is restored to the shown page, so the export posts the form as it was before
        // authorizing.
        site.Html = page;
        site.Post(new Dictionary<string, string> { { "cmbExport", "E" }, { "__EVENTTARGET", "cmbExport" } });
        string file = Path.Combine(Path.GetTempPath(), "refund.xls");
        File.WriteAllBytes(file, site.Bytes);
        string text = Tool.XlsText(file);
        // The Excel text is tab-separated, with the heading row and a Pending row among the
        // expected lines.
        foreach (var expected in new[] { "Sunrise Securities Ltd", "Release From  : 10-12-2026", "Client Code\tClient Name\tBranch\tAmount\tStatus", "CL0004\tDeepa Nair\tKolkata\t3000\tPending", "End Of Report" })
            Assert.Contains(expected, text);
        // Showing again, the seventh cell holds the status: the two ticked rows are Authorized and
        // the untickable row is Completed.
        var after = Show(new Dictionary<string, string>()).Rows("grdAuthorized").Select(r => r[6]).ToArray();
        Assert.Equal(new[] { "Authorized", "Authorized", "Completed", "Pending" }, after);
    }
}
