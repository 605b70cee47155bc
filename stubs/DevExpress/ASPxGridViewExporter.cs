// Stand-in for the DevExpress grid exporter (see ASPxGridView.cs): writes the grid's visible rows
// to the response as PDF (PDFsharp), XLS (NPOI), RTF or CSV.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI;
using NPOI.HSSF.UserModel;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace DevExpress.Web.ASPxGridView.Export
{
    /// <summary>
    /// Unlike DevExpress, whose exports keep numbers as numbers, this stub writes every value as
    /// text, including into XLS cells.
    /// </summary>
    public class ASPxGridViewExporter : Control
    {
        public string GridViewID { get; set; }
        public string FileName { get; set; }

        DataTable Table() { return ((ASPxGridView)NamingContainer.FindControl(GridViewID)).ExportTable(); }

        void Write(string extension, string contentType, byte[] content)
        {
            var response = Page.Response;
            response.Clear();
            response.ContentType = contentType;
            response.AddHeader("Content-Disposition", "attachment; filename=" + (FileName ?? GridViewID) + "." + extension);
            response.BinaryWrite(content);
            response.End();
        }

        public void WritePdfToResponse() { Write("pdf", "application/pdf", Pdf(Table())); }
        public void WriteXlsToResponse() { Write("xls", "application/vnd.ms-excel", Xls(Table())); }
        public void WriteRtfToResponse() { Write("rtf", "application/rtf", Encoding.ASCII.GetBytes(Rtf(Table()))); }
        public void WriteCsvToResponse() { Write("csv", "text/csv", Encoding.UTF8.GetBytes(Csv(Table()))); }

        static string[][] Lines(DataTable t)
        {
            return new[] { t.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray() }
                .Concat(t.Rows.Cast<DataRow>().Select(r => r.ItemArray.Select(Convert.ToString).ToArray())).ToArray();
        }

        static string Csv(DataTable t)
        {
            return string.Concat(Lines(t).Select(l => string.Join(",", l.Select(v => v.IndexOfAny(new[] { ',', '"', '\n' }) < 0 ? v : "\"" + v.Replace("\"", "\"\"") + "\"")) + "\r\n"));
        }

        static string Rtf(DataTable t)
        {
            var sb = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\fs18 ");
            foreach (var line in Lines(t))
            {
                sb.Append(@"\trowd");
                for (int i = 1; i <= line.Length; i++) sb.Append(@"\cellx" + i * 1800);
                foreach (var v in line)
                {
                    sb.Append(@"\intbl ");
                    foreach (char ch in v) sb.Append(ch == '\\' || ch == '{' || ch == '}' ? "\\" + ch : ch > 127 ? @"\u" + (int)ch + "?" : ch.ToString());
                    sb.Append(@"\cell ");
                }
                sb.Append(@"\row ");
            }
            return sb.Append("}").ToString();
        }

        static byte[] Xls(DataTable t)
        {
            var book = new HSSFWorkbook();
            var sheet = book.CreateSheet("Sheet1");
            var lines = Lines(t);
            for (int r = 0; r < lines.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < lines[r].Length; c++) row.CreateCell(c).SetCellValue(lines[r][c]);
            }
            var stream = new MemoryStream();
            book.Write(stream);
            return stream.ToArray();
        }

        static byte[] Pdf(DataTable t)
        {
            if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new DejaVuFontResolver();
            var document = new PdfDocument();
            XGraphics g = null;
            var lines = Lines(t);
            double y = 1000, size = 8;
            double[] widths = null;
            foreach (var line in lines)
            {
                if (y > 550)
                {
                    var page = document.AddPage();
                    page.Orientation = PdfSharp.PageOrientation.Landscape;
                    g = XGraphics.FromPdfPage(page);
                    y = 40;
                    if (widths == null)
                    {
                        // Each column as wide as its widest text in bold; the font shrinks until all columns fit on the page.
                        var bold = new XFont("DejaVu Sans", size, XFontStyleEx.Bold);
                        widths = lines[0].Select((_, c) => lines.Max(l => g.MeasureString(l[c], bold).Width) + 4).ToArray();
                        double scale = Math.Min(1, (page.Width.Point - 60) / widths.Sum());
                        widths = widths.Select(w => w * scale).ToArray();
                        size *= scale;
                    }
                }
                var font = new XFont("DejaVu Sans", size, line == lines[0] ? XFontStyleEx.Bold : XFontStyleEx.Regular);
                double x = 30;
                for (int c = 0; c < line.Length; x += widths[c++]) g.DrawString(line[c], font, XBrushes.Black, new XRect(x, y, widths[c], 14), XStringFormats.TopLeft);
                y += 14;
            }
            var stream = new MemoryStream();
            document.Save(stream);
            return stream.ToArray();
        }
    }

    /// <summary>PDFsharp finds no fonts by itself on Linux: this hands it Debian's DejaVu Sans.</summary>
    public class DejaVuFontResolver : IFontResolver
    {
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            return new FontResolverInfo(bold ? "DejaVuSans-Bold" : "DejaVuSans");
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/" + faceName + ".ttf");
        }
    }
}
