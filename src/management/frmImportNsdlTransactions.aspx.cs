/*
 * Imports an NSDL transaction file uploaded by the user through a stored procedure and reports the
 * outcome on the page. The upload is saved under a GUID name, copied to a second folder whose path
 * is handed to sp_Import_NsdlTransactions1, and both copies are deleted after the import. The
 * procedure's first result cell is the status, either "Successful" or a message shown in an alert.
 */
using System;
using System.IO;
using System.Configuration;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
public partial class management_frmImportNsdlTransactions : System.Web.UI.Page
{
    DBEngine oDBEngine = new DBEngine(string.Empty);
    DataSet ds = new DataSet();
    private SqlConnection con;
    private string strCon;
    private SqlCommand cmd;
    private string FilePath;
    private string FileName;
    private string UploadPath;
    private string path;
    private string uid;
    private string cur_datetime;
    #region Page Events

    /// <summary>
    /// Page access is checked against the requested URL in PreInit, before any control events run.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        String currenturl = HttpContext.Current.Request.Url.ToString();
        oDBEngine.Call_CheckPageaccessebility(currenturl);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (System.Web.HttpContext.Current.Session["userid"] == null)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
        }
        // The height script is registered on every request, postbacks included.
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "heightL", "<script>height();</script>");
       
    }
    #endregion
    /// <summary>
    /// The user id and the database time are kept in fields because ImportFile reads them rather
    /// than taking them as arguments.
    /// </summary>
    protected void btnImport_Click(object sender, EventArgs e)
    {
        if (Session["userid"] == null) return;
        if (FileUpload1.HasFile)
        {
            FilePath = System.IO.Path.GetFullPath(FileUpload1.PostedFile.FileName);
            FileName = System.IO.Path.GetFileName(FileUpload1.PostedFile.FileName);

            // The saved file name is a GUID in "N" format with no extension, so concurrent uploads
            // of the same file name do not collide.
            UploadPath = Server.MapPath(ConfigurationManager.AppSettings["SaveCSV"].ToString() + Guid.NewGuid().ToString("N"));
            FileUpload1.PostedFile.SaveAs(UploadPath);
            // A copy under the same GUID name is placed in SaveCSVsql. That path is what the stored
            // procedure opens, so the folder must be reachable by the database server.
            path = Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], Path.GetFileName(UploadPath));
            System.IO.File.Copy(UploadPath, path, true);
            uid = Session["userid"].ToString();
            cur_datetime = oDBEngine.GetDate().ToString();
            ImportFile(path);
            // Both copies are removed after ImportFile returns, whether the import succeeded or
            // reported a failure message.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            if (File.Exists(UploadPath))
            {
                File.Delete(UploadPath);
            }
        }
        else
            lblImportStatus.Text = "Please select a file to import...";
    }

   
    /// <summary>
    /// Calls the import procedure with the file path, user, timestamp string and chosen version,
    /// then reads the status from table 0, row 0, column 0.
    /// </summary>
    protected void ImportFile(string filePath)
    {
        using (SqlConnection sqlConnection1 = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {           
            using (SqlDataAdapter sqlComm = new SqlDataAdapter("sp_Import_NsdlTransactions1", sqlConnection1))
            {               
                sqlComm.SelectCommand.Parameters.AddWithValue("file_path", filePath);
                sqlComm.SelectCommand.Parameters.AddWithValue("userid", uid);
                sqlComm.SelectCommand.Parameters.AddWithValue("create_modify_datetime", cur_datetime);
                sqlComm.SelectCommand.Parameters.AddWithValue("version", ddlVersion.SelectedValue);
                sqlComm.SelectCommand.CommandType = CommandType.StoredProcedure;
                sqlComm.SelectCommand.CommandTimeout = 0;
                
                try
                {
                    if (sqlConnection1.State == ConnectionState.Closed)
                    {
                        sqlConnection1.Open();
                    }
                    // Reset clears earlier results so Tables[0] is this call's status table.
                    ds.Reset();
                    sqlComm.Fill(ds);
                    if (ds.Tables[0].Rows[0][0].ToString() == "Successful")
                        lblImportStatus.Text = "File " + FileName + " has been imported successfully.";
                    else
                    {
                        lblImportStatus.Text = "";
                        // Any status other than "Successful" clears the label and is shown in an
                        // alert. JavaScriptStringEncode keeps quotes in the message from breaking
                        // the script string.
                        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "tran", "alert('" + HttpUtility.JavaScriptStringEncode(ds.Tables[0].Rows[0][0].ToString()) + "');", true);
                    }
                    
                }                
                catch (Exception ex)
                {
                    // Database or file errors are caught here and shown as the exception message
                    // on the label.
                    lblImportStatus.Text = ex.Message;
                }
            }
        }
    }
   
}
