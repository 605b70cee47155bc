/*
 * Checks that pages need a signed-in user with rights. A signed-in admin opens pages. An anonymous
 * session gets SignOff on page loads and on posts. User 2 is redirected to the login page with a
 * denial, even when posting the admin's loaded form.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

public class SignInTests
{
    [Fact]
    public void SignedInUserOpensPagesOthersAreSentAway()
    {
        var site = Site.SignedIn();
        Assert.Contains("Signed in as admin (NSE-FO)", site.Text);
        site.Get("management/cdslIssur.aspx");
        Assert.Contains("CDSL Issuers", site.Text);
        Assert.DoesNotContain("SignOff()", site.Html);

        // A fresh Site has no sign-in cookie.
        var anonymous = new Site();
        anonymous.Get("management/ClearingFee.aspx");
        Assert.Contains("<script>SignOff();</script>", anonymous.Html);
        foreach (var page in new[] { "Export_Trades.aspx", "GeneratePayout.aspx", "CfSettingsMain.aspx", "AuthorizeExcessMarginRefund.aspx", "frmImportNsdlTransactions.aspx" })
        {
            anonymous.Get("management/" + page);
            // One post presses every button name at once and attaches a file, so whichever button
            // a page handles, it must answer with SignOff. The upload folder must stay empty
            // afterwards.
            anonymous.Post(new Dictionary<string, string> { { "btnshow", "Show" }, { "btnImport", "Import" }, { "btnSave", "Save" }, { "btn_show", "Show" }, { "btnExport", "Export" } }, "FileUpload1", "n.txt", "x");
            Assert.Contains("<script>SignOff();</script>", anonymous.Html);
        }
        Assert.Empty(Directory.GetFiles("../../src/Upload"));

        var guest = Site.SignedIn("2");
        guest.Get("management/ClearingFee.aspx");
        // Redirects are followed, so the request URI of the last response is the login page with
        // the denied page named.
        Assert.EndsWith("Login.aspx?denied=ClearingFee.aspx", guest.Response.RequestMessage.RequestUri.ToString());
        Assert.Contains("You have no right to ClearingFee.aspx", guest.Text);
        site.Get("management/ClearingFee.aspx");
        // The guest posts the admin's loaded form from its own session and is still redirected.
        guest.Url = site.Url;
        guest.Html = site.Html;
        guest.Post(new Dictionary<string, string> { { "cmbExport", "2" }, { "__EVENTTARGET", "cmbExport" } });
        Assert.EndsWith("Login.aspx?denied=ClearingFee.aspx", guest.Response.RequestMessage.RequestUri.ToString());
    }
}
