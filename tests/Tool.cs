/*
 * Test helpers that run an external program and return its standard output, and that flatten an
 * .xls workbook's first sheet into text, one line per row.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;

static class Tool
{
    public static string Run(string file, string arguments)
    {
        var p = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, UseShellExecute = false });
        // Reading the output to the end before waiting keeps the child from blocking on a full
        // output pipe.
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
    }

    /// <summary>Every cell of every row of the workbook's first sheet, tab-separated.</summary>
    public static string XlsText(string file)
    {
        using (var stream = File.OpenRead(file))
        {
            var sheet = new HSSFWorkbook(stream).GetSheetAt(0);
            // LastRowNum is zero-based, hence the +1, and GetRow gives null for rows with no
            // cells, which are skipped.
            return string.Join("\n", Enumerable.Range(0, sheet.LastRowNum + 1).Select(sheet.GetRow).Where(r => r != null)
                .Select(r => string.Join("\t", r.Cells.Select(c => c.ToString()))));
        }
    }
}
