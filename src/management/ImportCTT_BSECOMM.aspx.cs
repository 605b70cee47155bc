/*
 * Imports an uploaded CTT file into the database through a stored procedure. BtnSave_Click saves
 * the upload under a random name in the SaveCSV folder and copies it into the SaveCSVsql folder.
 * It then passes that copy's path, the user, the segment and the company to Import_CTT_BSECOMM as
 * parallel name, type and value arrays, and deletes both files in finally. btnYes_Click follows
 * the same save, copy and call steps for Import_BSECOMMClosingRates under the name kept in
 * hdfname. PreInit checks page access for the current URL.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using BusinessLogicLayer;
using System.IO;

public partial class management_ImportCTT_BSECOMM : System.Web.UI.Page
{
    /// <summary>
    /// The same index in InputName, InputType and InputValue describes one procedure parameter: its
    /// name, its type code and its value.
    /// </summary>
    public string[] InputName = new string[20];
    public string[] InputType = new string[20];
    public string[] InputValue = new string[20];
    public string[] InputName1 = new string[20];
    public string[] InputType1 = new string[20];
    public string[] InputValue1 = new string[20];
    DataTable dt1 = new DataTable();
    string FilePath = "";
    DBEngine oDBEngine = new DBEngine(string.Empty);

    System.IO.FileInfo FIICXCSV;
    string TableName;
    string t1;
    System.IO.FileInfo securitytxt;
    string[] lineSplit;
    string BenAccountNumber;
    string dpId;
    string date;
    string isin;
    string settlementId;
    string path;
    string path1;
    string FileName;
    string s;
    string pathHolding;
    string pathRemat;
    string time;
    string cannotParse;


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
        // The yes/no row is hidden again on every request, postbacks included.
        trYesNo.Visible = false;
        if (!IsPostBack)
        {
            // The || short-circuits, so LastCompany is read only when usersegid is present. A
            // missing segment or a blank company runs parent.URL() in the browser.
            if (HttpContext.Current.Session["usersegid"] == null || HttpContext.Current.Session["LastCompany"].ToString().Trim() == "")
            {
                Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>parent.URL();</script>");
            }

        }

    }

    protected void BtnSave_Click(object sender, EventArgs e)
    {
        string filepath2 = null;
        try
        {
            // A length of zero covers both no file chosen and an empty file; either way the
            // blank-file alert is shown and nothing is saved.
            if (MarketStatsSelectFile.FileContent.Length != 0)
            {
                path = string.Empty;
                path1 = string.Empty;
                FileName = string.Empty;
                s = string.Empty;
                time = string.Empty;
                cannotParse = string.Empty;

                TransctionDescription td = new TransctionDescription();

                // GetFileName drops any client directory part from the posted name. The bare name
                // goes into hdfname so btnYes_Click can reuse it on a later postback.
                FilePath = System.IO.Path.GetFullPath(MarketStatsSelectFile.PostedFile.FileName);
                 FileName = System.IO.Path.GetFileName(FilePath);
                hdfname.Value = FileName;

                // The file on disk is named by a 32-hex-digit Guid with no hyphens, not by the
                // client's name, so uploads don't overwrite each other. SaveCSV is joined by plain
                // concatenation, so the setting must end with a separator.
                filepath2 = Server.MapPath(System.Configuration.ConfigurationManager.AppSettings["SaveCSV"].ToString() + Guid.NewGuid().ToString("N"));

                MarketStatsSelectFile.PostedFile.SaveAs(filepath2);

                System.IO.FileInfo file1 = new System.IO.FileInfo(filepath2);

                // The procedure is given the path of the copy in the SaveCSVsql folder, not the
                // MapPath location the upload was first saved to.
                path = System.IO.Path.Combine(System.Configuration.ConfigurationManager.AppSettings["SaveCSVsql"], System.IO.Path.GetFileName(filepath2));

                FIICXCSV = new System.IO.FileInfo(filepath2);
                // Passing true overwrites any file already at the target path.
                System.IO.File.Copy(filepath2, path, true);

                ClearArray();
                DBEngine ofin = new DBEngine(ConfigurationSettings.AppSettings["DBConnectionDefault"]);

                // The names are set out of index order, but only the index matters: 0 Module, 1
                // FilePath, 2 ModifyUser, 3 ExcSegmt, 4 ExchangeTrades_CompanyID.
                InputName[0] = "Module";
                InputName[2] = "ModifyUser";
                InputName[1] = "FilePath";
                InputName[3] = "ExcSegmt";
                InputName[4] = "ExchangeTrades_CompanyID";

                InputType[0] = "V";
                InputType[2] = "I";
                InputType[1] = "V";
                InputType[3] = "I";
                InputType[4] = "V";
                InputValue[0] = "InsertCTT";
                // A null Session userid throws here; the catch below shows that error as an alert.
                InputValue[2] = Session["userid"].ToString();
                InputValue[1] = path.ToString().Trim();
                InputValue[3] = HttpContext.Current.Session["usersegid"].ToString().Trim();
                InputValue[4]= HttpContext.Current.Session["LastCompany"].ToString().Trim();

                SQLProcedures.SelectProcedureArr("[Import_CTT_BSECOMM]", InputName, InputType, InputValue);

                Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('CTT File Imported Successfully!');</script>");
            }
            else
            {
                Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('Selected File Cannot Be Blank!');</script>");
            }
        }
        catch (Exception ex)
        {
            // JavaScriptStringEncode with true escapes the message and wraps it in quotes, so it
            // becomes a single JavaScript string argument to alert.
            Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert(" + HttpUtility.JavaScriptStringEncode(ex.Message, true) + ");</script>");
        }
        finally
        {
            // finally runs after success and after failure. If the failure came before filepath2
            // was set, it is still null, and File.Exists returns false for null, so no delete is
            // tried.
            if (System.IO.File.Exists(filepath2))
            {
                System.IO.File.Delete(filepath2);
            }
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
        }
    }

    /// <summary>
    /// Each Array.Clear covers Length - 1 entries, so with 20 entries it clears indexes 0 to 18 and
    /// leaves index 19 as it was.
    /// </summary>
    public void ClearArray()
    {
        Array.Clear(InputName, 0, InputName.Length - 1);
        Array.Clear(InputType, 0, InputType.Length - 1);
        Array.Clear(InputValue, 0, InputValue.Length - 1);        
    }

    /// <summary>
    /// Runs only when a file with the name kept in hdfname exists under SaveCSV. It deletes that
    /// file, saves the current upload under the same name, copies it into SaveCSVsql and calls the
    /// closing-rates import with three parameters.
    /// </summary>
    protected void btnYes_Click(object sender, EventArgs e)
    {        
                        // GetFileName keeps only the last segment of the value sent back in the
                        // hidden field, so any directory part is dropped before it is appended to
                        // SaveCSV.
                        FileName = System.IO.Path.GetFileName(hdfname.Value);
                        if (System.IO.File.Exists(Server.MapPath(System.Configuration.ConfigurationManager.AppSettings["SaveCSV"].ToString() + FileName)))
                        {
                            System.IO.File.Delete(Server.MapPath(System.Configuration.ConfigurationManager.AppSettings["SaveCSV"].ToString() + FileName));
                            path = string.Empty;
                            path1 = string.Empty;
                            FileName = string.Empty;
                            s = string.Empty;
                            time = string.Empty;
                            cannotParse = string.Empty;

                            TransctionDescription td = new TransctionDescription();

                            FileName = System.IO.Path.GetFileName(hdfname.Value);

                            string filepath2 = Server.MapPath(System.Configuration.ConfigurationManager.AppSettings["SaveCSV"].ToString() + FileName);

                            MarketStatsSelectFile.PostedFile.SaveAs(filepath2);

                            System.IO.FileInfo file1 = new System.IO.FileInfo(filepath2);

                            path = System.IO.Path.Combine(System.Configuration.ConfigurationManager.AppSettings["SaveCSVsql"], FileName);

                            FIICXCSV = new System.IO.FileInfo(filepath2);
                            System.IO.File.Copy(filepath2, path, true);

                            // Only indexes 0 to 2 are filled after this clear; index 3 onward
                            // carries no value for this call.
                            ClearArray();
                            DBEngine ofin = new DBEngine(ConfigurationSettings.AppSettings["DBConnectionDefault"]);

                            InputName[0] = "Module";
                            InputName[2] = "ModifyUser";
                            InputName[1] = "FilePath";

                            InputType[0] = "V";
                            InputType[2] = "I";
                            InputType[1] = "V";
                            InputValue[0] = "InsertMarketStats";
                            InputValue[2] = Session["userid"].ToString();
                            InputValue[1] = path.ToString().Trim();

                            // This handler has no try/catch, so a failure in the procedure call
                            // propagates out of the event.
                            SQLProcedures.SelectProcedureArr("Import_BSECOMMClosingRates", InputName, InputType, InputValue);
                            trYesNo.Visible = false;
                            Page.ClientScript.RegisterStartupScript(this.GetType(), "PageScript", "<script language='javascript'>alert('Import Successfully!');</script>");
                        }                  
    }

    protected void btnNo_Click(object sender, EventArgs e)
    {             
        trYesNo.Visible = false;
    }

   
}
