/*
 * Drives a page that exports trade records to delimited files that are zipped and sent to the
 * browser. Page_Load sets the default trade date range and registers the CallServer client
 * function. Client callbacks go through RaiseCallbackEvent: search requests get a '$'-separated
 * query description built by CallUserList, and selected rows are turned into id lists. Those lists
 * end up in hidden fields that runProcedure reads to call the Export_Trades stored procedure.
 * btnExport_Click then writes each returned name/data table pair to disk, zips it and starts the
 * download.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SegmentSettings;
using BusinessLogicLayer;
public partial class management_Export_Trades : System.Web.UI.Page, System.Web.UI.ICallbackEventHandler
{
    /// <summary>
    /// Uses the connection string stored under the DBConnectionDefault application setting.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]);
    Converter oconverter = new Converter();

    GenericCsvExport oGenCsvExport;
    GenericMethod oGenericMethod;

    /// <summary>
    /// Set by CallUserList and read back by RaiseCallbackEvent in the same request, so the two must
    /// run in that order.
    /// </summary>
    string CombinedGroupByQuery;
    /// <summary>
    /// Reply text for the current client callback: set in RaiseCallbackEvent and returned by
    /// GetCallbackResult, which ASP.NET calls after it.
    /// </summary>
    string data;
    bool FileWritten;

    protected void Page_Load(object sender, EventArgs e)
    {
        // Without a logged-in user, only the sign-off script is registered and none of the page
        // setup below runs.
        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(GetType(), "SighOff", "<script>SignOff();</script>");
            return;
        }
        Page.ClientScript.RegisterStartupScript(GetType(), "heightL", "<script>height();</script>");
        // The session value must be comma-separated with a date as its first part, or the
        // conversion below throws.
        string expdt = Session["StartdateFundsPayindate"].ToString();
        string[] startenddate = expdt.Split(',');
        DateTime startdate = Convert.ToDateTime(startenddate[0]);
        startdate.ToString("yyyy-MM-dd");
        if (!IsPostBack)
        {
            DtFrom.EditFormatString = oconverter.GetDateFormat("Date");
            DtTo.EditFormatString = oconverter.GetDateFormat("Date");

            DateTime sysdt = oDBEngine.GetDate();

            DateTime dt =Convert.ToDateTime(sysdt.ToShortDateString());

            string varFinYear = HttpContext.Current.Session["LastFinYear"].ToString();
            string[] varFinalyear = varFinYear.Split('-');
            int FrmMonth = Convert.ToInt32(varFinalyear[1].ToString().Trim());

            DateTime fyenddate = Convert.ToDateTime(HttpContext.Current.Session["FinYearEnd"].ToString());

            // When the current database date is on or past the financial year end, both pickers
            // default to the year-end date; otherwise both default to today.
            if(dt >= fyenddate)
            {
                DtFrom.Value = Convert.ToDateTime(HttpContext.Current.Session["FinYearEnd"].ToString());
                DtTo.Value = Convert.ToDateTime(HttpContext.Current.Session["FinYearEnd"].ToString());
            }
            else
            {
                DtFrom.Value = Convert.ToDateTime(oDBEngine.GetDate().ToShortDateString());
                DtTo.Value = Convert.ToDateTime(oDBEngine.GetDate().ToShortDateString());
            }

            Page.ClientScript.RegisterStartupScript(GetType(), "PageLoad12", "<script>PageLoad();</script>");
            
            // A null call matches none of the branches, so this only clears CombinedGroupByQuery
            // and reads the company row.
            CallUserList(null);
        }
        // Registered on every request, so the client-side CallServer(arg, context) always posts to
        // RaiseCallbackEvent and hands the reply to ReceiveServerData.
        String cbReference = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
        String callbackScript = "function CallServer(arg, context){ " + cbReference + ";}";
        Page.ClientScript.RegisterClientScriptBlock(GetType(), "CallServer", callbackScript, true);
    }
    #region Data From Code
    /// <summary>
    /// Builds a five-part description, joined by '$', of a search: tables, select columns, where
    /// clause, order by and search column. Single quotes are escaped as \' for use inside script
    /// text. The requested kind is chosen by WhichCall, and any other value leaves the result
    /// empty.
    /// </summary>
    private void CallUserList(string WhichCall)
    {
        string str = string.Empty;
        this.CombinedGroupByQuery = str;

        // dtCompany must have at least one row with six columns, or the indexing below throws.
        DataTable dtCompany = oDBEngine.GetCompanyDetail(Session["LastCompany"].ToString(), Session["UserSegID"].ToString());

        string lblLoginExchSeg = dtCompany.Rows[0][4].ToString() + " - " + dtCompany.Rows[0][5].ToString();

        if (WhichCall == "CallAjax-Branch")
        {
            string Table = " tbl_master_branch ";
            string CoulmnName = " top 10 ltrim(rtrim(branch_description))+' ['+ltrim(rtrim(branch_code))+']' as BranchName,branch_id as BranchID ";
            // Branch results are limited to the ids in the user's branch hierarchy session value,
            // which is inserted directly as an IN list.
            string WhereClause = " (branch_description Like 'RequestLetter%' or branch_code Like 'RequestLetter%') and branch_id in(" + Session["userbranchHierarchy"].ToString() + ") ";
            string OrderBy = "";
            string SearchTable = " BranchName ";
            string CombinedGroupQuery = Table + "$" + CoulmnName + "$" + WhereClause + "$" + OrderBy + "$" + SearchTable;
            CombinedGroupQuery = CombinedGroupQuery.Replace("'", @"\'");
            this.CombinedGroupByQuery = CombinedGroupQuery;
        }

        if (WhichCall == "CallAjax-Group")
        {
            // A value of "0" is the "Select GroupType" entry that BindGroup inserts, so no group
            // query is built and the client Validate(3) script runs instead.
            if (ddlgrouptype.SelectedValue != "0")
            {
                string Table = " tbl_master_groupMaster ";
                string CoulmnName = " top 10 ltrim(rtrim(gpm_Description))+' ['+ltrim(rtrim(gpm_code))+']' as GroupName,Cast(gpm_id as varchar) as GroupID ";
                string WhereClause = " gpm_Type='" + ddlgrouptype.SelectedItem.Text + "' and (gpm_Description Like 'RequestLetter%' or  gpm_code Like 'RequestLetter%')";
                string OrderBy = "";
                string SearchTable = " gpm_Description ";
                string CombinedGroupQuery = Table + "$" + CoulmnName + "$" + WhereClause + "$" + OrderBy + "$" + SearchTable;
                CombinedGroupQuery = CombinedGroupQuery.Replace("'", @"\'");
                this.CombinedGroupByQuery = CombinedGroupQuery;
            }
            else
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "Validate", "Validate(3);", true);
            }
        }

        if (WhichCall == "CallAjax-Client")
        {
            string Table = " tbl_master_contact,tbl_master_branch,tbl_master_contactexchange ";
            string CoulmnName = " distinct top 10  isnull(rtrim(cnt_firstName),'')+' '+isnull(rtrim(cnt_middlename),'')+' '+isnull(rtrim(cnt_lastName),'')+' ['+isnull(ltrim(rtrim(crg_tcode)),'')+']'  as ClientName ,cnt_internalID as ClientID ";
            // Results are limited to contacts whose internal id starts with CL, joined to their
            // branch and exchange rows for the current company.
            string WhereClause = " cnt_branchid=branch_id and crg_cntid=cnt_internalid  and cnt_internalid like 'CL%' AND crg_company ='" + Session["LastCompany"].ToString() + "' AND (crg_tcode LIKE 'RequestLetter%'  OR CNT_FIRSTNAME  LIKE 'RequestLetter%') ";
            string OrderBy = "";
            string SearchTable = " ";
            string CombinedClientQuery = Table + "$" + CoulmnName + "$" + WhereClause + "$" + OrderBy + "$" + SearchTable;
            CombinedClientQuery = CombinedClientQuery.Replace("'", @"\'");
            this.CombinedGroupByQuery = CombinedClientQuery;
        }
    }
    #endregion
    

    string ICallbackEventHandler.GetCallbackResult()
    {
        return data;
    }

    void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {
        // With no session user, data stays unset and the callback returns no reply.
        if (Session["userid"] == null) return;
        #region AjaxCall
        string whichcall = eventArgument.ToString();
        if (whichcall == "CallAjax-Client" || whichcall == "CallAjax-Branch" || whichcall == "CallAjax-Group")
        {
            CallUserList(whichcall);
            // Reverses the \' escaping from CallUserList, because the reply goes back as plain
            // callback text and not inside a script literal.
            this.CombinedGroupByQuery = this.CombinedGroupByQuery.Replace(@"\'", "'");
            data = "AjaxQuery~" + CombinedGroupByQuery;
            return;
        }
        #endregion

        //For GetData Branch Client Group
        
        string eventArg = whichcall;
        
        // Expected format is "Kind~row,row,..." with each row as "id;label"; a missing '~' or ';'
        // makes the indexing below throw.
        string[] EventArguments = eventArg.Split('~'); // Split EventArguments
        
        string[] RowSplit = EventArguments[1].Split(',');// Split multiple Rows

        string AddValue = "";
        string AddValueDetails = "";
        for (int i = 0; i < RowSplit.Length; i++)
        {
            // For Branch and Group the ids are joined as they are, for example
            // "Branch~12;North,15;South" gives "12,15".
            if (EventArguments[0] != "Client")
            {
                string[] CheckValue = RowSplit[i].Split(';');

                if (AddValue == "")
                {
                    AddValue = CheckValue[0];
                    AddValueDetails = CheckValue[0] + ";" + CheckValue[1];
                }
                else
                {
                    AddValue = AddValue + "," + CheckValue[0];
                    AddValueDetails = AddValueDetails + "," + CheckValue[0] + ";" + CheckValue[1];
                }
            }
            else 
            {
                string[] CheckValue = RowSplit[i].Split(';');

                // Client ids keep only the text before the first '-' and are quoted, so
                // "Client~CL01-A;Ann,CL02-B;Bob" gives "'CL01','CL02'".
                string[] client = CheckValue[0].Split('-');
                if (AddValue == "")
                {
                    AddValue = "'" + client[0] + "'";
                    AddValueDetails = "'" + client[0] + "';" + CheckValue[1];
                }
                else
                {
                    AddValue = AddValue + ",'" + client[0] + "'";
                    AddValueDetails = AddValueDetails + ",'" + client[0] + "';" + CheckValue[1];
                }
            }
        }

        // The reply echoes the kind so the client can tell which list the ids belong to.
        if (EventArguments[0] == "Branch")
        {
            data = "Branch~" + AddValue ;
        }
        else if (EventArguments[0] == "Group")
        {
            data = "Group~" + AddValue;
        }
        else if (EventArguments[0] == "Client")
        {
            data = "Client~" +  AddValue ;
        }
    }

    /// <summary>
    /// Fills the group type list with the distinct gpm_Type values. The "Select GroupType" entry
    /// with value "0" goes first in both branches, which is the value CallUserList checks before
    /// building a group search.
    /// </summary>
    public void BindGroup()
    {
        ddlgrouptype.Items.Clear();
        DataTable dt1 = oDBEngine.GetDataTable("tbl_master_groupmaster", "distinct gpm_Type", null);
        if (dt1.Rows.Count > 0)
        {
            ddlgrouptype.DataSource = dt1;
            ddlgrouptype.DataTextField = "gpm_Type";
            ddlgrouptype.DataValueField = "gpm_Type";
            ddlgrouptype.DataBind();
            ddlgrouptype.Items.Insert(0, new ListItem("Select GroupType", "0"));
            dt1.Dispose();
        }
        else
        {
            ddlgrouptype.Items.Insert(0, new ListItem("Select GroupType", "0"));
        }
    }

    protected void btnhide_Click(object sender, EventArgs e)
    {
        
        // Group types are loaded only when grouping by group (value "1") and no groups have been
        // chosen yet.
        if (ddlGroup.SelectedItem.Value.ToString() == "1")
        {
            if (HiddenField_Group.Value.ToString().Trim() == "")
            {
                BindGroup();
            }
        }
    }

    protected DataSet runProcedure()
    {
        string[] paramName = new string[11];
        string[] paramValue = new string[11];
        string[] paramType = new string[11];
        // LastSettNo must be at least eight characters: the first seven are the settlement number
        // and the eighth is its type, so "1234567N" gives SettNo "1234567" and SettType "N".
        string LastSettNo = Session["LastSettNo"].ToString().Substring(0, 7);
        string LastSettType = Session["LastSettNo"].ToString().Substring(7, 1);
        paramName[0] = "CompanyID";
        paramValue[0] = Session["LastCompany"].ToString();
        paramType[0] = "V";

        paramName[1] = "SegmentID";
        paramValue[1] = Session["UserSegID"].ToString();
        paramType[1] = "I";

        paramName[2] = "ExchangeSegmentID";
        paramValue[2] = Session["ExchangeSegmentID"].ToString();
        paramType[2] = "V";

        paramName[3] = "TradeDate";
        paramValue[3] = DtFrom.Date.ToString("yyyy-MM-dd");
        paramType[3] = "D";
        
        paramName[4] = "SettNo";
        paramValue[4] = LastSettNo;
        paramType[4] = "I";

        paramName[5] = "SettType";
        paramValue[5] = LastSettType;
        paramType[5] = "V";

        paramName[6] = "GrpBy";
        // ddlGroup values map as "0" to branch, "1" to group and "2" to client. If none of the
        // matching radio buttons is checked, GrpBy stays null.
        if (ddlGroup.SelectedItem.Value.ToString() == "0")
        {
            if (rdbranchclientAll.Checked || rdbranchclientSelected.Checked)
            {
                paramValue[6] = "BRANCH";
            }
        }
        else if (ddlGroup.SelectedItem.Value.ToString() == "2")
        {
            if (rdbranchclientAll.Checked || rdbranchclientSelected.Checked)
            {
                paramValue[6] = "CLIENT";
            }
        }
        else if (ddlGroup.SelectedItem.Value.ToString() == "1")
        {
            if (rdddlgrouptypeAll.Checked || rdddlgrouptypeSelected.Checked)
            {
                paramValue[6] = "GROUP";
            }   
        }

        // An Excepted radio overrides the value chosen above, for example a branch grouping with
        // Excepted checked becomes EXCEPTBRANCH.
        if (rdbranchclientExcepted.Checked || rdddlgrouptypeExcepted.Checked)
        {
            if (ddlGroup.SelectedItem.Value.ToString() == "0")
            {
                paramValue[6] = "EXCEPTBRANCH";
            }
            else if (ddlGroup.SelectedItem.Value.ToString() == "1")
            {
                paramValue[6] = "EXCEPTGROUP";
            }
            else if (ddlGroup.SelectedItem.Value.ToString() == "2")
            {
                paramValue[6] = "EXCEPTCLIENT";
            }
            
        }
        paramType[6] = "V";

        paramName[7] = "GrpByID";
        // All three hidden fields empty means no selection, so "All" is sent; otherwise the field
        // for the current grouping is used.
        if (HiddenField_Branch.Value.ToString() == "" && HiddenField_Group.Value.ToString() == "" && HiddenField_Client.Value.ToString() == "")
        {
            paramValue[7] = "All";
        }
        else
        {
            if (ddlGroup.SelectedItem.Value.ToString() == "0")
            {
                paramValue[7] = HiddenField_Branch.Value;
            }
            if (ddlGroup.SelectedItem.Value.ToString() == "1")
            {
                paramValue[7] = HiddenField_Group.Value;
            }
            if (ddlGroup.SelectedItem.Value.ToString() == "2")
            {
                // Strips the quotes added in RaiseCallbackEvent, turning "'CL01','CL02'" into
                // "CL01,CL02".
                paramValue[7] = HiddenField_Client.Value.Replace("'", "");
            }
        }
        paramType[7] = "V";

        paramName[8] = "GrpType";
        if (ddlGroup.SelectedItem.Value.ToString() == "1")
        {
            paramValue[8] = ddlgrouptype.SelectedItem.Text.ToString().Trim();   
        }
        else
        {
            paramValue[8] = "";   
        }
        paramType[8] = "V";
        
        paramName[9] = "IsSeparateFiles";
        if (ChkForSeparateFiles.Checked)
        {
            paramValue[9] = "Y";
        }
        else
        {
            paramValue[9] = "N";
        }
        paramType[9] = "V";

        paramName[10] = "TradeDateTo";
        paramValue[10] = DtTo.Date.ToString("yyyy-MM-dd");
        paramType[10] = "D";

        // The tables returned by the procedure are read by btnExport_Click in a fixed layout: the
        // client code first, then pairs of file name and file data.
        return SQLProcedures.SelectProcedureArrDS("Export_Trades", paramName, paramType, paramValue);
    }
    protected void btnExport_Click(object sender, EventArgs e)
    {
        if (Session["userid"] == null) return;
        oGenCsvExport = new GenericCsvExport();
        string ReturnPath = null;
        string FileName = null;
        string FilePath = null;
        string ClientCode = null;
        // The empty DataSet is replaced at once by the result of runProcedure.
        DataSet DS = new DataSet();
        
        DS = runProcedure();

        //Creates ExportFiles Folder
        if (!System.IO.Directory.Exists(Server.MapPath("../ExportFiles")))
        {
            System.IO.Directory.CreateDirectory(Server.MapPath("../ExportFiles"));
        }
        
        //Creates ExportTrades Folder
        if (!System.IO.Directory.Exists(Server.MapPath("../ExportFiles/ExportTrades")))
        {
            System.IO.Directory.CreateDirectory(Server.MapPath("../ExportFiles/ExportTrades"));
        }

        // Fewer than three tables means there is not even one file name and data pair, so only the
        // no-record alert is shown.
        if (DS.Tables.Count < 3)
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "NoRecordAlert", "NoRecordAlert();", true);
        }
        else
        {
           if (DS.Tables.Count > 3)
            {
                ClientCode = DS.Tables[0].Rows[0][0].ToString();
                // Each pass uses table i as the file name and table i+1 as its rows, and the extra
                // i++ below moves to the next pair. With five tables the passes are i=1 (tables 1
                // and 2) and i=3 (tables 3 and 4), and the loop ends at i=5. The bound Count-1
                // keeps i+1 within range.
                for (int i = 1; i < DS.Tables.Count-1; i++)
                {
                    FileName = DS.Tables[i].Rows[0][0].ToString();
                    FilePath = Server.MapPath("../ExportFiles/ExportTrades/") + FileName;
                    // Exchange segments "4" and "5" get pipe-delimited files, and all others get
                    // comma-delimited ones.
                    if (Session["ExchangeSegmentID"].ToString() == "4" || Session["ExchangeSegmentID"].ToString() == "5")
                    {
                        FileWritten = oGenCsvExport.WriteFile(DS.Tables[i + 1], FilePath, "|");
                    }
                    else
                    {
                        FileWritten = oGenCsvExport.WriteFile(DS.Tables[i + 1], FilePath, ",");
                    }
                    i++;
                    if (FileWritten)
                    {
                        // Every zip call receives the same ClientCode, and ReturnPath keeps the
                        // path from the last successful call, which is the one downloaded after
                        // the loop.
                        ReturnPath = oGenCsvExport.ZipFile(FilePath, FileName, ClientCode);
                    }
                    else
                    {
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "ErrorAlert", "ErrorAlert('Error In Exporting Files!!!!');", true);
                    }
                }
                oGenCsvExport.DownloadFile(ReturnPath, ClientCode + ".zip");
            }
           else
           {
                // With exactly three tables there is a single pair: table 1 holds the file name
                // and table 2 the rows.
                ClientCode = DS.Tables[0].Rows[0][0].ToString();
                FileName = DS.Tables[1].Rows[0][0].ToString();
                FilePath = Server.MapPath("../ExportFiles/ExportTrades/") + FileName;
                if (Session["ExchangeSegmentID"].ToString() == "4" || Session["ExchangeSegmentID"].ToString() == "5")
                {
                    FileWritten = oGenCsvExport.WriteFile(DS.Tables[2], FilePath, "|");
                }
                else
                {
                    FileWritten = oGenCsvExport.WriteFile(DS.Tables[2], FilePath, ",");
                }
                if (FileWritten)
                {
                    ReturnPath = oGenCsvExport.ZipFile(FilePath, FileName, ClientCode);
                    oGenCsvExport.DownloadFile(ReturnPath, ClientCode + ".zip");
                }
                else
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "ErrorAlert", "ErrorAlert('Error In Exporting Files!!!!');", true);
                }
           }
        }
    }
}
