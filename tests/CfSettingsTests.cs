/*
 * Drives the CF settings page through signed-in Site sessions and checks three things: the form a
 * new or an existing setting opens with, what saving and updating writes to Config_ScripMain, and
 * the detail grid's delete, refresh and cancel commands. Each test starts its own session.
 * Database effects are read back through Scalar on a separate SQL connection. The assertions
 * depend on seeded rows, such as setting 1 for client CL0001.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Xunit;

public class CfSettingsTests
{
    /// <summary>
    /// Opens setting 1 in edit mode. The seeded detail grid needs at least two rows for the first
    /// test and exactly two for the delete test.
    /// </summary>
    const string Existing = "management/CfSettingsMain.aspx?cfid=1&clientid=CL0001&clientname=Amit%20Kumar%20Sharma&ClientType=Client&Addurl=Edit";
    /// <summary>
    /// cfid=0 with Addurl=ADD asks for a new setting for client CL0004. The save test reads the
    /// created id back from hddncfid.
    /// </summary>
    const string New = "management/CfSettingsMain.aspx?cfid=0&clientid=CL0004&clientname=Deepa%20Nair&ClientType=Client&Addurl=ADD";

    /// <summary>
    /// Runs one query on its own connection and returns the first column of the first row. The
    /// connection closes when the using block ends.
    /// </summary>
    static object Scalar(string sql)
    {
        using (var con = new SqlConnection("Data Source=127.0.0.1,14330;User ID=t;Password=t;Encrypt=false")) { con.Open(); return new SqlCommand(sql, con).ExecuteScalar(); }
    }

    [Fact]
    public void OpensANewOrAnExistingSetting()
    {
        var site = Site.SignedIn();
        site.Get(New);
        Assert.Contains("CF Settings: Deepa Nair Sunrise Securities Ltd [NSE-FO]", site.Text);
        // A new setting's date defaults to today, in the day-month-year form the page shows.
        Assert.Equal(DateTime.Today.ToString("dd-MM-yyyy"), site.Fields()["Dateedit"]);
        Assert.Equal("1", site.Fields()["ddlMode"]);
        site.Get(Existing);
        Assert.Equal("01-04-2026", site.Fields()["Dateedit"]);
        Assert.Equal("2", site.Fields()["ddlmtmGenerate"]);
        // The checkbox counts as ticked when its tag carries checked. The regex takes the first
        // input tag whose markup mentions ChkPostCharges.
        Assert.Contains("checked", System.Text.RegularExpressions.Regex.Match(site.Html, "<input[^>]*ChkPostCharges[^>]*>").Value);
        // Rows(...)[1] is the second data row. Skip(1) drops its first cell and compares the
        // remaining three.
        Assert.Equal(new[] { "Nifty Futures [NIFTY]", "SL01", "0.03" }, System.Linq.Enumerable.Skip(site.Rows("CFDetailGrid")[1], 1));
    }

    [Fact]
    public void SavesNewThenUpdatesAndEdits()
    {
        var site = Site.SignedIn();
        site.Get(New);
        // Saving a new setting without detail rows still stores the main row, and the page then
        // asks for details. The new id is left in hddncfid, so the next post from this page works
        // on that row.
        site.Post(new Dictionary<string, string> { { "ddlMode", "2" }, { "btnSave", "Save" } });
        Assert.Contains("alert('Please Add CF-Settings Detail !!!')", site.Html);
        string id = site.Fields()["hddncfid"];
        Assert.Equal("CL0004", Scalar("select ScripMain_CID from Config_ScripMain where ScripMain_ID = " + id));
        // Posting again from the returned page changes the stored decimals. Exactly one CL0004 row
        // must now have decimal 3.
        site.Post(new Dictionary<string, string> { { "txtcommdecimal", "3" }, { "btnSave", "Save" } });
        Assert.Equal(1L, Scalar("select count(*) from Config_ScripMain where ScripMain_CID = 'CL0004' and ScripMain_Decimal = 3"));
        // Reopening with the stored id in the URL takes the edit path, which answers with the
        // update message.
        site.Get(New.Replace("cfid=0", "cfid=" + id));
        site.Post(new Dictionary<string, string> { { "txtcommdecimal", "4" }, { "btnSave", "Save" } });
        Assert.Contains("alert('Updated Successfully !!')", site.Html);
        Assert.Equal(1L, Scalar("select count(*) from Config_ScripMain where ScripMain_CID = 'CL0004' and ScripMain_Decimal = 4"));
        site.Get(Existing);
        // ddlChangeOn is stored in ScripMain_PriceBasis and read back as a string.
        site.Post(new Dictionary<string, string> { { "ddlChangeOn", "1" }, { "btnSave", "Save" } });
        Assert.Contains("alert('Updated Successfully !!')", site.Html);
        Assert.Equal("1", Scalar("select ScripMain_PriceBasis from Config_ScripMain where ScripMain_ID = 1"));
    }

    [Fact]
    public void DeletesADetailRowRefreshesAndCancels()
    {
        var site = Site.SignedIn();
        site.Get(Existing);
        var page = site.Html;
        // DELETE|1 removes the second detail row. GridCommand splices the grid's new HTML into
        // Html, so Rows then sees one row and the database one detail row.
        site.GridCommand("CFDetailGrid", "DELETE|1");
        Assert.Equal("All", Assert.Single(site.Rows("CFDetailGrid"))[1]);
        Assert.Equal(1L, Scalar("select count(*) from Config_ScripDetail where ScripDetail_MainID = 1"));
        // The custom command show rebuilds the grid, which still holds the single row.
        site.GridCommand("CFDetailGrid", "CUSTOM|show");
        Assert.Single(site.Rows("CFDetailGrid"));
        // Html is set back to the page as first loaded, so the cancel post is built from its
        // original form fields.
        site.Html = page;
        site.Post(new Dictionary<string, string> { { "btnCancel", "Cancel" } });
        // Cancel answers with a script that closes the parent's edit window.
        Assert.Contains("<script>parent.editwin.close();</script>", site.Html);
    }
}
