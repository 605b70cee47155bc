/*
 * Tests the payout page: its bank list, the client and branch picker callbacks, and the payables
 * list filtered by branch, client and amount. It also checks the exports, voucher generation by
 * cheque and by NEFT, and a later balance lookup. Show signs in, loads the page and posts Show
 * with the main account fixed to SYSTM00001 for customers, the given date and any extra choices.
 * Payables reads the billing grid, keeps rows with a non-empty first cell, and joins the second
 * and fifth cells.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

public class PayoutTests
{
    static Site Show(Dictionary<string, string> choice, string date = "13-12-2026")
    {
        var site = Site.SignedIn();
        site.Get("management/GeneratePayout.aspx");
        // The choice dictionary is copied and the fixed fields are added with Add. A choice
        // repeating one of these keys would make the initializer throw.
        site.Post(new Dictionary<string, string>(choice) { { "HdnMainAc", "'SYSTM00001'" }, { "HdnMainAcCode", "SYSTM00001" }, { "HdnSubLedgerType", "CUSTOMERS" }, { "dtFor", date }, { "btn_show", "Show" } });
        return site;
    }

    static string[] Payables(Site site) { return site.Rows("grdBilling").Where(r => r[0] != "").Select(r => r[1] + " " + r[4]).ToArray(); }

    [Fact]
    public void BankListAndPickers()
    {
        var site = Site.SignedIn();
        site.Get("management/GeneratePayout.aspx");
        // The bank dropdown must list BANK0001 with its account number and leave out the other
        // bank.
        Assert.Contains("<option value=\"BANK0001\">HDFC Bank [50100012345]</option>", site.Html);
        Assert.DoesNotContain("ICICI", site.Html);
        // The client callback quotes each id and keeps the name after its semicolon. The branch
        // callback keeps only the ids, comma-separated.
        Assert.Equal("Clients~'CL0001';Amit,'CL0003';Chetan", site.Callback("__Page", "Clients~CL0001;Amit,CL0003;Chetan"));
        Assert.Equal("Branch~2,3", site.Callback("__Page", "Branch~2;KOL,3;MUM"));
        // Branches 2 and 3 with a floor of 6000 leave a single payable.
        Assert.Equal(new[] { "CL0002 25,000.00" }, Payables(Show(new Dictionary<string, string> { { "branch", "rdbranchSelected" }, { "HdnBranch", "2,3" }, { "txtAmntGreaterThan", "6000" } })));
        Assert.Equal(new[] { "CL0003 5,000.00" }, Payables(Show(new Dictionary<string, string> { { "subac", "rdSubAcSelected" }, { "HdnClient", "'CL0003';Chetan" } })));
    }

    [Fact]
    public void ShowsPayablesAboveTheAmountAndExports()
    {
        var site = Show(new Dictionary<string, string>());
        Assert.Equal(new[] { "CL0001 40,000.00", "CL0002 25,000.00", "CL0003 5,000.00" }, Payables(site));
        // A floor of 10000 drops the 5,000.00 payable and leaves two. A floor of 90000 leaves none
        // and an alert.
        Assert.Equal(2, Payables(Show(new Dictionary<string, string> { { "txtAmntGreaterThan", "10000" } })).Length);
        Assert.Contains("alert('No Record Found !!');", Show(new Dictionary<string, string> { { "txtAmntGreaterThan", "90000" } }).Html);
        var page = site.Html;
        foreach (var format in new[] { "E", "P" })
        {
            // Html is reset so each export posts the form of the shown list.
            site.Html = page;
            site.Post(new Dictionary<string, string> { { "ddlExport", format }, { "__EVENTTARGET", "ddlExport" } });
            string file = Path.Combine(Path.GetTempPath(), site.FileName);
            File.WriteAllBytes(file, site.Bytes);
            string text = format == "E" ? Tool.XlsText(file) : Tool.Run("pdftotext", "-layout \"" + file + "\" -");
            Assert.Contains("Generate Payout For [13-Dec-2026]", text);
            Assert.Contains("Chetan Mehta", text);
            Assert.Contains("End Of Report", text);
            // Paying is the grid's input column and must not reach the export.
            Assert.DoesNotContain("Paying", text);
        }
    }

    [Fact]
    public void GeneratesVouchersByChequeAndNeftAndGivesTheBalance()
    {
        var site = Show(new Dictionary<string, string>(), "14-12-2026");
        // Each row's checkbox name has a prefix, and the same prefix names that row's cheque
        // number and paying amount fields.
        var boxes = Regex.Matches(site.Html, "name=\"([^\"]*)\\$ChkDelivery\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        // The first row pays 15000 of its 40000 by cheque 100001. The second row is ticked without
        // an amount and leaves the list. A second Show then gives CL0001 the remaining 25,000.00.
        site.Post(new Dictionary<string, string> { { boxes[0] + "$ChkDelivery", "on" }, { boxes[0] + "$txtChqNo", "100001" }, { boxes[0] + "$txtPaying", "15000" },
            { boxes[1] + "$ChkDelivery", "on" }, { boxes[1] + "$txtChqNo", "100002" }, { "txtMainNarration", "Payout" }, { "btnGenerate", "Generate" } });
        Assert.Contains("AfterInsert();", site.Html);
        using (var con = new SqlConnection("Data Source=127.0.0.1,14330;User ID=t;Password=t;Encrypt=false"))
        {
            con.Open();
            // The voucher line joins the instrument number, amount and narration.
            Assert.Equal("100001 15000 Payout", new SqlCommand("select CashBank_InstrumentNumber + ' ' + convert(varchar, CashBank_Amount) + ' ' + CashBank_LineNarration from Trans_CashBankVouchers where CashBank_SubAccountID = 'CL0001'", con).ExecuteScalar());
            Assert.Equal(new[] { "CL0001 25,000.00", "CL0003 5,000.00" }, Payables(Show(new Dictionary<string, string>(), "14-12-2026")));
            // ddlPMode E pays by NEFT. The first ticked row, CL0001's remaining 25000, becomes
            // voucher 3, and (By NEFT) is appended to its narration.
            site = Show(new Dictionary<string, string> { { "ddlPMode", "E" } }, "14-12-2026");
            site.Post(new Dictionary<string, string> { { Regex.Match(site.Html, "name=\"([^\"]*ChkDelivery)\"").Groups[1].Value, "on" }, { "txtMainNarration", "Dec" }, { "btnGenerate", "Generate" } });
            Assert.Equal("E 25000 Dec (By NEFT)", new SqlCommand("select CashBank_InstrumentType + ' ' + convert(varchar, CashBank_Amount) + ' ' + CashBank_LineNarration from Trans_CashBankVouchers where CashBank_ID = 3", con).ExecuteScalar());
        }
        // Calls the page method with a JSON body. custid is a tilde-joined date, client and
        // further ids, and the reply wraps the formatted balance in d.
        var balance = site.Client.PostAsync(Site.Root + "management/GeneratePayout.aspx/GetContactName",
            new StringContent("{\"custid\":\"2026-12-14~CL0003~2~COM001\"}", Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
        Assert.Equal("{\"d\":\"5,000.00\"}", balance);
    }
}
