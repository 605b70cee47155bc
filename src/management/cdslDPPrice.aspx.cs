/*
 * Imports a CDSL DP price file. The upload is saved under a random name, and its first line is
 * read as a '~'-separated date line. The remaining text, with '~' turned into '|', is written to a
 * .csv copy in SaveCSVsql, and that path is passed to SP_Import_CdslDPPrice. Before writing,
 * checkISBilled asks cdsl_ISBilledMonth whether that month is already billed for the DP id that
 * bind_CompanyID_SegmentID derives from the session; a result of "1" stops the import. Both files
 * are deleted in finally.
 */
using System;
using System.Configuration;
using System.Web;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using BusinessLogicLayer;

public partial class management_cdslDPPrice : System.Web.UI.Page
{
    /// <summary>
    /// The three arrays run in parallel: the same index holds one parameter's name, type code and
    /// value.
    /// </summary>
    public string[] InputName = new string[5];
    public string[] InputType = new string[5];
    public string[] InputValue = new string[5];

    DBEngine oDBEngine = new DBEngine(ConfigurationSettings.AppSettings["DBConnectionDefault"]);

    protected void Page_PreInit(object sender, EventArgs e)
    {
        string currenturl = HttpContext.Current.Request.Url.ToString();
        // Check PageAccessebility
        oDBEngine.Call_CheckPageaccessebility(currenturl);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
        }

        Page.ClientScript.RegisterStartupScript(this.GetType(), "heightL", "<script>height();</script>");
    }

    protected void BtnSave_Click(object sender, EventArgs e)
    {
        string PathSave11 = null, PathSaveToDB = null;
        try
        {
            System.IO.Path.GetFullPath(OFDSelectFile.PostedFile.FileName);
            string FileName = System.IO.Path.GetFileName(OFDSelectFile.PostedFile.FileName);
            string FileContnt;
            // The upload is stored under a Guid name with no hyphens, so concurrent uploads don't
            // collide.
            string SaveCsvfilePath = System.IO.Path.Combine(System.Configuration.ConfigurationManager.AppSettings["SaveCSV"], Guid.NewGuid().ToString("N"));
           
            PathSave11 = Server.MapPath(SaveCsvfilePath);
            OFDSelectFile.SaveAs(PathSave11);


            FileInfo FIINDXCSV = new FileInfo(PathSave11);
            PathSaveToDB = System.IO.Path.Combine(System.Configuration.ConfigurationManager.AppSettings["SaveCSVsql"], Path.GetFileName(PathSave11));
            // The Guid name has no extension, so ChangeExtension simply appends ".csv".
            PathSaveToDB = System.IO.Path.ChangeExtension(PathSaveToDB, ".csv");

                string billDate="";
                // FileInfo.ToString returns the path it was constructed with, so this opens the
                // saved upload. An empty file makes ReadLine return null, and the later Replace
                // and Split calls then throw into the catch.
                using (var reader = new StreamReader(FIINDXCSV.ToString()))
            {
                string DateLine = reader.ReadLine();
                FileContnt = reader.ReadToEnd();
                FileContnt = FileContnt.Replace('~', '|');
                FileContnt = FileContnt.Replace(DateLine, "");
                // The bill date is the text before the first '~' on the first line.
                billDate = DateLine.Split('~').GetValue(0).ToString();
                    
            }
                // The field is read as ddMMyyyy and rearranged to MM-dd-yyyy, so "ddMMyyyy"
                // becomes "MM-dd-yyyy"; a field shorter than four characters makes Substring
                // throw. Convert.ToDateTime then parses the result with the current culture.
                billDate = billDate.Substring(2, 2)+"-" + billDate.Substring(0, 2)+"-" + billDate.Substring(4); 

                // The date is sent to the procedure as text in "dd MMMM yyyy" form, with the full
                // month name.
                if (checkISBilled(string.Format("{0:dd MMMM yyyy}", Convert.ToDateTime(billDate))) == "1")
                {
                    importstatus.Text = string.Format("{0:MMMM}", DateTime.Parse(billDate)) + " month bill already done. \n Delete this month Bill Before import.";
                }
                else
                {
                // The .csv copy is only written when the month is not billed, so PathSaveToDB may
                // not exist by the time finally runs.
                StreamWriter writer = new StreamWriter(PathSaveToDB);
            writer.Write(FileContnt);
            writer.Close();

            // Without a session user the file is still written, but no procedure is called and no
            // status text is set.
            if (Session["userid"] != null)
            {

                ClearArray();

                InputName[0] = "FilePath";
                InputName[1] = "Module";
                InputName[2] = "ModifyUser";
                InputName[3] = "DPPrice_DP";

                InputType[0] = "V";
                InputType[1] = "V";
                InputType[2] = "V";
                InputType[3] = "V";

                InputValue[0] = PathSaveToDB.ToString().Trim();
                InputValue[1] = "dpprice";
                InputValue[2] = Session["userid"].ToString();
                InputValue[3] = "CDSL";

                SQLProcedures.SelectProcedureArr("SP_Import_CdslDPPrice", InputName, InputType, InputValue);            

                importstatus.Text = "File " + FileName + " Successfully Updated";
            }
                }
        }
        catch (Exception ex)
        {
            importstatus.Text = ex.Message.ToString() + "<br>";
            importstatus.Text += "Error importing. Please try again";
        }
        finally
        {
            // PathSaveToDB is still null if the failure came before it was assigned; File.Exists
            // returns false for null, so the deletes are skipped.
            if (System.IO.File.Exists(PathSaveToDB))
            {
                System.IO.File.Delete(PathSaveToDB);
            }
            if (File.Exists(PathSave11))
            {
                File.Delete(PathSave11);
            }
        }
    }

    /// <summary>
    /// Each clear covers Length - 1 entries, so with 5 entries it clears indexes 0 to 3.
    /// </summary>
    public void ClearArray()
    {
        Array.Clear(InputName, 0, InputName.Length - 1);
        Array.Clear(InputType, 0, InputType.Length - 1);
        Array.Clear(InputValue, 0, InputValue.Length - 1);
    }
     
    /// <summary>
    /// Only dp_Id of the four outputs is sent to the procedure. The caller compares the first cell
    /// of the first row with "1"; no returned rows makes Rows[0] throw into the caller's catch.
    /// </summary>
    private string checkISBilled(string time)
    {
        string CompanyId; string dp_Id; string SegmentId; string billnoFinYear;

        bind_CompanyID_SegmentID(out CompanyId, out dp_Id, out SegmentId, out billnoFinYear);

        DataTable dt = new DataTable();
        using (SqlConnection conme = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {

            SqlCommand cmd = new SqlCommand("cdsl_ISBilledMonth", conme);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@currentDate", time);
            cmd.Parameters.AddWithValue("@dpid", dp_Id);
            // A CommandTimeout of 0 lets the command run without a time limit.
            cmd.CommandTimeout = 0;
            SqlDataAdapter da = new SqlDataAdapter();
            da.SelectCommand = cmd;
            da.Fill(dt);
        }

        return dt.Rows[0][0].ToString();

    }

    /// <summary>
    /// billnoFinYear takes the last two characters of each half of LastFinYear, so "abcd-efgh"
    /// gives "-cdgh-".
    /// </summary>
    private void bind_CompanyID_SegmentID(out string CompanyId, out string dp_Id, out string SegmentId, out string billnoFinYear)
    {
        string[] FinishYearArr = System.Web.HttpContext.Current.Session["LastFinYear"].ToString().Split('-');
        billnoFinYear = "-" + FinishYearArr[0].Substring(2) + FinishYearArr[1].Substring(2).Trim() + "-";

        long lastSegment;
        // If the session value is missing or not numeric, TryParse leaves lastSegment at 0.
        long.TryParse(Convert.ToString(System.Web.HttpContext.Current.Session["userlastsegment"]), out lastSegment);

        // The inner query picks the company of the session's last segment and lists its exchange
        // segments; the outer filter keeps the one whose Segment text matches that segment's name.
        // The columns come out as exch_compId, exch_internalId, exch_TMCode, Segment.
        DataTable dt = oDBEngine.GetDataTable("(select exch_compId,exch_internalId,exch_TMCode, isnull((select exh_shortName from tbl_master_Exchange where exh_cntId=tbl_master_companyExchange.exch_exchId)+'-'+exch_segmentId,exch_membershiptype) as Segment from tbl_master_companyExchange where exch_compid in  (select top 1 ls_lastCompany from tbl_trans_Lastsegment where ls_lastSegment=" + lastSegment + ")) as D ", "*", "Segment in(select seg_name from tbl_master_segment where seg_id=" + lastSegment + ")");
        // Row 0 must exist or this throws. Its columns map as index 0 to CompanyId, index 2
        // (exch_TMCode) to dp_Id and index 1 (exch_internalId) to SegmentId.
        CompanyId = dt.Rows[0][0].ToString();
        dp_Id = dt.Rows[0][2].ToString();
        SegmentId = dt.Rows[0][1].ToString();
    }

}
