/*
 * Checks the clearing fee page for the signed-in segment: its grid rows, four export formats, and
 * the grid's sort, refresh and edit callbacks. Open signs in with the default user and segment and
 * loads the page. Exported PDF and Excel files are turned into text with outside tools before
 * searching.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

public class ClearingFeeTests
{
    static Site Open()
    {
        var site = Site.SignedIn();
        site.Get("management/ClearingFee.aspx");
        return site;
    }

    [Fact]
    public void ListsTheFeesOfTheSignedInSegment()
    {
        var rows = Open().Rows("ServiceTaxGrid");
        Assert.Equal(2, rows.Count);
        // The first row has an empty ninth cell, meaning no end date, and shows Yes. The second
        // row ended on 31 Mar 2026 and shows No.
        Assert.Equal(new[] { "Edit", "Sunrise Securities Ltd", "NSE_FO", "Nifty Futures", "National Stock Exchange", "INR", "0.5", "01 Apr 2026", "", "Yes", "Standard Fees" }, rows[0]);
        Assert.Equal(new[] { "All", "01 Apr 2025", "31 Mar 2026", "No" }, new[] { rows[1][3], rows[1][7], rows[1][8], rows[1][9] });
    }

    [Fact]
    public void ExportsTheListInFourFormats()
    {
        var site = Open();
        var page = site.Html;
        foreach (var format in new[] { "1", "2", "3", "4" })
        {
            // Html is reset each round, so every export posts the form of the page as first
            // loaded.
            site.Html = page;
            site.Post(new Dictionary<string, string> { { "cmbExport", format }, { "__EVENTTARGET", "cmbExport" } });
            string file = Path.Combine(Path.GetTempPath(), site.FileName);
            File.WriteAllBytes(file, site.Bytes);
            // Format 1 is read as PDF through pdftotext and format 2 through Tool.XlsText. Formats
            // 3 and 4 are decoded straight from the bytes as UTF-8.
            string text = format == "1" ? Tool.Run("pdftotext", "-layout " + file + " -") : format == "2" ? Tool.XlsText(file) : Encoding.UTF8.GetString(site.Bytes);
            Assert.Contains("Nifty Futures", text);
            Assert.Contains("31 Mar 2026", text);
            Assert.Contains("Standard Fees", text);
        }
        // After the loop the last response is format 4, which arrives as ClearingFee.csv.
        Assert.Equal("ClearingFee.csv", site.FileName);
    }

    [Fact]
    public void CallbackClearsSortAndEditUpdatesOnlyOpenRows()
    {
        var site = Open();
        // Sorting by product puts the All row first. The refresh command must drop that sort so
        // the first row returns to the top.
        site.GridCommand("ServiceTaxGrid", "SORT|Product");
        Assert.Equal("All", site.Rows("ServiceTaxGrid")[0][3]);
        site.GridCommand("ServiceTaxGrid", "CUSTOM|refresh");
        var rows = site.Rows("ServiceTaxGrid");
        Assert.Equal("Nifty Futures", rows[0][3]);
        // Only the open row can be edited. The ended row shows a disabled Edit span, and just one
        // EDIT| command appears in the page.
        Assert.Contains("<span class=\"dxgvDisabled\">Edit</span>", site.Html);
        Assert.Equal(1, site.Html.Split(new[] { "EDIT|" }, System.StringSplitOptions.None).Length - 1);
        site.GridCommand("ServiceTaxGrid", "EDIT|0");
        // UPDATE carries the row index and a field=value pair. The rate is the seventh cell of the
        // rebuilt grid.
        site.GridCommand("ServiceTaxGrid", "UPDATE|0|ClearingFee_Rate=0.55");
        Assert.Equal("0.55", site.Rows("ServiceTaxGrid")[0][6]);
    }
}
