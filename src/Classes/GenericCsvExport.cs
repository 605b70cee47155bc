using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Web;

namespace BusinessLogicLayer
{
    /// <summary>Writes a table as a delimited file, zips it and sends the zip to the browser.</summary>
    public class GenericCsvExport
    {
        /// <summary>The column names, then one line per row; a value holding the delimiter or a quote is quoted.</summary>
        public bool WriteFile(DataTable table, string path, string delimiter)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(path))
                {
                    writer.WriteLine(string.Join(delimiter, table.Columns.Cast<DataColumn>().Select(c => Field(c.ColumnName, delimiter))));
                    foreach (DataRow row in table.Rows)
                        writer.WriteLine(string.Join(delimiter, row.ItemArray.Select(v => Field(v.ToString(), delimiter))));
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        private static string Field(string value, string delimiter)
        {
            return value.Contains(delimiter) || value.Contains("\"") ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }

        /// <summary>Adds the file to &lt;clientCode&gt;.zip beside it and gives the zip's path.</summary>
        public string ZipFile(string path, string fileName, string clientCode)
        {
            string zipPath = Path.Combine(Path.GetDirectoryName(path), clientCode + ".zip");
            using (ZipArchive zip = System.IO.Compression.ZipFile.Open(zipPath, ZipArchiveMode.Update))
            {
                ZipArchiveEntry old = zip.GetEntry(fileName);
                if (old != null)
                    old.Delete();
                zip.CreateEntryFromFile(path, fileName);
            }
            return zipPath;
        }

        /// <summary>Sends the file as an attachment named <paramref name="name"/>, then deletes it.</summary>
        public void DownloadFile(string path, string name)
        {
            byte[] content = File.ReadAllBytes(path);
            File.Delete(path);
            HttpResponse response = HttpContext.Current.Response;
            response.Clear();
            response.ContentType = "application/zip";
            response.AddHeader("Content-Disposition", "attachment; filename=" + name);
            response.BinaryWrite(content);
            response.End();
        }
    }

    public class TransctionDescription
    {
    }
}

namespace SegmentSettings
{
    public class GenericMethod
    {
    }
}
