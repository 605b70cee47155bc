/*
 * Turns a DataTable plus header and footer tables into one list of text lines, then either writes
 * them as cells of an NPOI .xls sheet or draws them on landscape PDFsharp pages, and streams the
 * bytes to the current response through Send. Header and footer rows each give a one-cell line
 * from their first column; the data part is the column names followed by each row's values as
 * text. Send ends the response, so an export call is the last thing its request does.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using NPOI.HSSF.UserModel;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

/// <summary>
/// Sends a report to the browser as an Excel (.xls) or PDF download: the header table's rows, the
/// table under its column names, then the footer table's rows.
/// </summary>
public class ExcelFile
{
    /// <summary>
    /// Single-cell lines are header or footer text, and lines as long as the column count are names
    /// or data; ExportToPDF relies on that difference, which a one-column table does not keep.
    /// </summary>
    private static List<string[]> Lines(DataTable table, DataTable header, DataTable footer)
    {
        List<string[]> lines = new List<string[]>();
        lines.AddRange(header.Rows.Cast<DataRow>().Select(r => new[] { r[0].ToString() }));
        lines.Add(table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
        lines.AddRange(table.Rows.Cast<DataRow>().Select(r => r.ItemArray.Select(v => v.ToString()).ToArray()));
        lines.AddRange(footer.Rows.Cast<DataRow>().Select(r => new[] { r[0].ToString() }));
        return lines;
    }

    private static void Send(string fileName, string contentType, MemoryStream content)
    {
        HttpResponse response = HttpContext.Current.Response;
        // Clear drops already buffered page output so the file is the whole body; End stops the
        // request by throwing ThreadAbortException, so code after an export call does not run.
        response.Clear();
        response.ContentType = contentType;
        // The quoted name keeps a file name with spaces whole.
        response.AddHeader("Content-Disposition", "attachment; filename=\"" + fileName + "\"");
        response.BinaryWrite(content.ToArray());
        response.End();
    }

    public void ExportToExcelforExcel(DataTable table, string fileName, string title, DataTable header, DataTable footer)
    {
        HSSFWorkbook book = new HSSFWorkbook();
        // The title becomes the sheet name, so it is held to Excel's sheet-name limits of 31
        // characters and no characters such as : / ? * [ ].
        NPOI.SS.UserModel.ISheet sheet = book.CreateSheet(title);
        List<string[]> lines = Lines(table, header, footer);
        for (int r = 0; r < lines.Count; r++)
        {
            NPOI.SS.UserModel.IRow row = sheet.CreateRow(r);
            // Every cell is set as a string, so numbers arrive in Excel as text.
            for (int c = 0; c < lines[r].Length; c++)
                row.CreateCell(c).SetCellValue(lines[r][c]);
        }
        MemoryStream stream = new MemoryStream();
        book.Write(stream);
        Send(fileName + ".xls", "application/vnd.ms-excel", stream);
    }

    public void ExportToPDF(DataTable table, string fileName, string title, DataTable header, DataTable footer)
    {
        // The resolver is process-wide, so it is installed only when none is set yet.
        if (GlobalFontSettings.FontResolver == null)
            GlobalFontSettings.FontResolver = new DejaVuFontResolver();
        PdfDocument document = new PdfDocument();
        document.Info.Title = title;
        XGraphics g = null;
        List<string[]> lines = Lines(table, header, footer);
        // y starts past the 550 limit so the first line opens the first page; usable and widths
        // get their values only then.
        double y = 1000, usable = 0;
        double[] widths = null;
        XFont font = new XFont("DejaVu Sans", 7);
        foreach (string[] line in lines)
        {
            // Lines sit 12 points apart from y = 40, and a new page starts once y passes 550, so
            // 43 lines fit per page.
            if (y > 550)
            {
                PdfPage page = document.AddPage();
                page.Orientation = PdfSharp.PageOrientation.Landscape;
                g = XGraphics.FromPdfPage(page);
                y = 40;
                if (widths == null)
                {
                    // Each column is as wide as its widest text; the font shrinks until all columns fit across the page.
                    usable = page.Width.Point - 60;
                    // Only lines with exactly as many cells as the table has columns are measured,
                    // so header and footer text does not widen any column; each maximum gets 4
                    // points of padding.
                    widths = Enumerable.Range(0, table.Columns.Count).Select(c => lines.Where(l => l.Length == table.Columns.Count).Max(l => g.MeasureString(l[c], font).Width) + 4).ToArray();
                    // Capped at 1, so narrow tables keep 7-point text: if usable is 700 points and
                    // the widths sum to 1,400, scale is 0.5 and both widths and font halve.
                    double scale = Math.Min(1, usable / widths.Sum());
                    widths = widths.Select(w => w * scale).ToArray();
                    font = new XFont("DejaVu Sans", 7 * scale);
                }
            }
            double x = 30;
            // x moves right by each column's width after drawing; a single-cell line is laid out
            // across the whole usable width rather than the first column's.
            for (int c = 0; c < line.Length; x += widths[c++])
                g.DrawString(line[c], font, XBrushes.Black, new XRect(x, y, line.Length == 1 ? usable : widths[c], 12), XStringFormats.TopLeft);
            // The line step stays 12 points even when the font has shrunk.
            y += 12;
        }
        MemoryStream stream = new MemoryStream();
        document.Save(stream);
        Send(fileName + ".pdf", "application/pdf", stream);
    }
}

/// <summary>PDFsharp finds no fonts by itself on Linux: this hands it Debian's DejaVu Sans.</summary>
public class DejaVuFontResolver : IFontResolver
{
    /// <summary>
    /// Every family maps to DejaVu Sans; italic is ignored and only bold chooses another face.
    /// </summary>
    public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
    {
        return new FontResolverInfo(bold ? "DejaVuSans-Bold" : "DejaVuSans");
    }

    public byte[] GetFont(string faceName)
    {
        // faceName is what ResolveTypeface returned, so the files read are DejaVuSans.ttf and
        // DejaVuSans-Bold.ttf; a missing file throws here.
        return File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/" + faceName + ".ttf");
    }
}
