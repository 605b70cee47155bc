/*
 * Unit-tests business-layer helpers directly, without the site. It covers Converter's amount, date
 * and XML formatting, and GenericCsvExport's file writing and zipping in a temp folder.
 */
using System.Data;
using System.IO;
using System.IO.Compression;
using BusinessLogicLayer;
using Xunit;

public class ConverterTests
{
    readonly Converter converter = new Converter();

    [Fact]
    public void AmountsUseIndianGroupingAndTheirSignRule()
    {
        // Indian grouping puts a comma before the last three digits, then one every two digits, so
        // 123456.5 becomes 1,23,456.50. getFormattedvalue shows a negative amount in brackets,
        // while the original-sign variant keeps a leading minus.
        Assert.Equal("1,23,456.50", converter.getFormattedvalue(123456.5m));
        Assert.Equal("(1,23,456.50)", converter.getFormattedvalue(-123456.5m));
        Assert.Equal("-12,345.00", converter.getFormattedvaluewithoriginalsign(-12345m));
    }

    [Fact]
    public void DatesAreRearrangedFromMonthFirst()
    {
        // Input is month first. ArrangeDate gives day/month/year, and ArrangeDate2 drops the time
        // and writes the month as three letters.
        Assert.Equal("14/12/2026", converter.ArrangeDate("12/14/2026"));
        Assert.Equal("14-Dec-2026", converter.ArrangeDate2("12/14/2026 12:00:00 AM"));
        Assert.Equal("dd-MM-yyyy", converter.GetDateFormat("Date"));
    }

    [Fact]
    public void TableXmlHasOneElementPerRowAndColumn()
    {
        var table = new DataTable();
        table.Columns.Add("ReleaseId");
        table.Columns.Add("CustomerID");
        table.Rows.Add("7", "CL0001");
        // Line endings are normalised to CRLF, so the comparison holds whichever newline the XML
        // writer used. The row becomes one Table1 element with a child element per column.
        Assert.Equal("<NewDataSet>\r\n  <Table1>\r\n    <ReleaseId>7</ReleaseId>\r\n    <CustomerID>CL0001</CustomerID>\r\n  </Table1>\r\n</NewDataSet>",
            converter.ConvertDataTableToXML(table).Replace("\r\n", "\n").Replace("\n", "\r\n"));
    }
}

public class CsvExportTests
{
    [Fact]
    public void WritesHeadingAndQuotesValuesHoldingTheDelimiterThenZips()
    {
        // The folder is deleted and recreated, so the zip check sees only files from this run.
        string folder = Path.Combine(Path.GetTempPath(), "csvtest");
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        Directory.CreateDirectory(folder);
        var table = new DataTable();
        table.Columns.Add("Name");
        table.Columns.Add("Qty");
        table.Rows.Add("Roy|Bina", "30");
        var export = new GenericCsvExport();
        string file = Path.Combine(folder, "t.csv");
        Assert.True(export.WriteFile(table, file, "|"));
        // The heading line carries the column names, and a value holding the delimiter is wrapped
        // in double quotes.
        Assert.Equal(new[] { "Name|Qty", "\"Roy|Bina\"|30" }, File.ReadAllLines(file));
        string zip = export.ZipFile(file, "t.csv", "Trades");
        // The archive must still hold a single entry after a second zip of the same file.
        export.ZipFile(file, "t.csv", "Trades");
        // The zip is named after the third argument and placed beside the file.
        Assert.Equal(Path.Combine(folder, "Trades.zip"), zip);
        using (var archive = ZipFile.OpenRead(zip)) Assert.Single(archive.Entries);
    }
}
