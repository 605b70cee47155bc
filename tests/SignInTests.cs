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

        var anonymous = new Site();
        anonymous.Get("management/ClearingFee.aspx");
        Assert.Contains("<script>SignOff();</script>", anonymous.Html);

        var guest = Site.SignedIn("2");
        guest.Get("management/ClearingFee.aspx");
        Assert.EndsWith("Login.aspx?denied=ClearingFee.aspx", guest.Response.RequestMessage.RequestUri.ToString());
        Assert.Contains("You have no right to ClearingFee.aspx", guest.Text);
    }
}
