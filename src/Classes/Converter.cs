using System;
using System.Data;
using System.Globalization;

/// <summary>Formats of dates and amounts, and the XML form of a table that the procedures read.</summary>
public class Converter
{
    private static readonly NumberFormatInfo Indian = new NumberFormatInfo { NumberGroupSizes = new[] { 3, 2 }, NumberDecimalDigits = 2 };

    /// <summary>The edit format of a date editor: "Date" or "DateTime".</summary>
    public string GetDateFormat(string kind)
    {
        return kind == "DateTime" ? "dd-MM-yyyy HH:mm" : "dd-MM-yyyy";
    }

    /// <summary>The rows as elements of /NewDataSet/Table1, one child element per column.</summary>
    public string ConvertDataTableToXML(DataTable table)
    {
        DataSet ds = new DataSet();
        DataTable copy = table.Copy();
        copy.TableName = "Table1";
        ds.Tables.Add(copy);
        return ds.GetXml();
    }

    /// <summary>An amount in Indian grouping, a negative one in brackets: (1,23,456.50).</summary>
    public string getFormattedvalue(decimal value)
    {
        string text = Math.Abs(value).ToString("N", Indian);
        return value < 0 ? "(" + text + ")" : text;
    }

    /// <summary>An amount in Indian grouping keeping its minus sign: -1,23,456.50.</summary>
    public string getFormattedvaluewithoriginalsign(decimal value)
    {
        return (value < 0 ? "-" : "") + Math.Abs(value).ToString("N", Indian);
    }

    /// <summary>A month-first date ("12/14/2026") as day-first: "14/12/2026".</summary>
    public string ArrangeDate(string date)
    {
        return DateTime.Parse(date, CultureInfo.GetCultureInfo("en-US")).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
    }

    /// <summary>A month-first date and time ("12/14/2026 12:00:00 AM") for display: "14-Dec-2026".</summary>
    public string ArrangeDate2(string date)
    {
        return DateTime.Parse(date, CultureInfo.GetCultureInfo("en-US")).ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture);
    }
}
