/*
 * Builds and posts payout payment vouchers. The user picks a bank account, a date, a payment mode
 * and a branch, group, client or sub-account filter, and the page reads payable balances from the
 * GeneratePayoutVoucher procedure into an editable grid. The rows the user ticks are then sent to
 * xmlCashBankInsert as one XML batch. On the way, btn_show_Click calls procedure(), which runs
 * SetPropertiesValue and then PageValidation and keeps the result in ViewState["bill"]. gridbind
 * then reshapes that result into DtGrid, saved as ViewState["DtGrid"] for export. The page object
 * is created anew for each request, so its fields start fresh each time, and anything kept between
 * postbacks lives in ViewState, Session or hidden fields.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using DevExpress.Web;
using DevExpress.Web.Data;
using DevExpress.Web.ASPxClasses;

using System.Data.SqlClient;
using System.Collections.Generic;
using System.Drawing;

public partial class management_GeneratePayout : System.Web.UI.Page, System.Web.UI.ICallbackEventHandler
{
    #region Page Post -event(s)
    /// <summary>
    /// Runs before every other page event, so the access check on the full request URL happens
    /// before any control is loaded or bound.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        string url = HttpContext.Current.Request.Url.ToString();
        oDBEngine.Call_CheckPageaccessebility(url);
    }
    #endregion

    #region Page Local-Event(s)

    private ExcelFile objExcel = new ExcelFile();
    private Converter oconverter = new Converter();

    // Atttach Client Call Back event.
    protected void Page_Load(object sender, EventArgs e)
    {
        // With no user in session, only the SignOff script is registered and Page_Load stops, so
        // nothing is bound and neither callback function is emitted.
        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
            return;
        }
      
            Page.ClientScript.RegisterStartupScript(GetType(), "JScript", "<script language='javascript'>Page_Load();</script>");
       
        // First-load setup: default date, bank list, cleared filter lists and the CallServer
        // function. Postbacks skip it and rely on control view state.
        if (!IsPostBack)
        {
            date();
            BindBankName();
            Client = null;
            Branch = null;
            Group = null;

            // The generated reference posts arg to RaiseCallbackEvent and hands the string from
            // GetCallbackResult to the client function ReceiveServerData.
            String cbReference = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
            String callbackScript = "function CallServer(arg, context){ " + cbReference + ";}";
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "CallServer", callbackScript, true);
        }
        // CallServer1 is registered on every request, unlike CallServer. It sends to the same
        // RaiseCallbackEvent but returns results to ReceiveSvrData.
        String cbReference1 = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveSvrData", "context");
        String callbackScript1 = "function CallServer1(arg, context){ " + cbReference1 + ";}";
        Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "CallServer1", callbackScript1, true);
    }

    public void BindBankName()
    {
        // Loads the company's client bank accounts of type Bank. The list shows "Name [AcNumber]"
        // and uses the account code as the value. The company id from Session is placed directly
        // into the filter text.
        DataTable dt = oDBEngine.GetDataTable("Master_MainAccount", "MainAccount_AccountCode,MainAccount_Name+' ['+MainAccount_BankAcNumber+']'  as MainAccount_Name"," MainAccount_BankCashType='Bank' and MainAccount_BankAccountType='Client' and MainAccount_BankCompany='"+Session["LastCompany"].ToString() +"'");
        ddlBankName.DataTextField = "MainAccount_Name";
        ddlBankName.DataValueField = "MainAccount_AccountCode";
        ddlBankName.DataSource = dt;
        ddlBankName.DataBind();
    }

    // set For date
    private void date()
    {
        dtFor.EditFormatString = oconverter.GetDateFormat("Date");
     
            // GetDateTimeFormats returns the server date in every pattern of the current culture.
            // Entry 2 is parsed back with Convert.ToDateTime, so that entry must be readable in
            // the same culture.
            string[] date = oDBEngine.GetDate().GetDateTimeFormats();
            dtFor.Value = Convert.ToDateTime(date[2]);
    }

    #endregion

    #region Clients CallBack Method
    /// <summary>
    /// Client, Branch and Group hold the comma-joined id lists that RaiseCallbackEvent builds for
    /// each filter kind. SubClients holds the list for the EM kind.
    /// </summary>
    private string Client;
    private string SubClients = "";
    private string Branch;
    private string Group;
    private string[] idlist;
    private string data;
    private int pageindex;
    private int pagecount;
    private int pageSize;
    private int rowcount;


    //Receive the RaiseCallbackEvent(string eventArgument) Method for Callback.
    string ICallbackEventHandler.GetCallbackResult()
    {
        // Returns the reply RaiseCallbackEvent set during the same callback. For EM no reply is
        // assigned, so the result is whatever data already holds, which is null on a new page
        // instance.
        return data;
    }

    /// <summary>
    /// The argument has the form "Kind~item,item,…" with each item "id;text". For kind Branch,
    /// "Branch~5;North,7;South" yields strClients "5,7" and the reply "Branch~5,7". The split needs
    /// at least one '~', and every item needs a ';', or an IndexOutOfRangeException follows.
    /// </summary>
    void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {
        string szData = eventArgument.ToString();
        string[] comp = szData.Split('~');
        string strClients = "";
        string scriptData = "";
        idlist = comp[1].Split(',');
        for (int i = 0; i < idlist.Length; i++)
        {
            // For kinds other than Clients, ids are joined unquoted. scriptData keeps each id with
            // its text, but only the Clients reply sends it back.
            if (comp[0] != "Clients")
            {
                string[] details = idlist[i].Split(';');
                if (strClients == "")
                {
                    strClients = details[0];
                    scriptData = details[0] + ";" + details[1];
                }
                else
                {
                    strClients = strClients + "," + details[0];
                    scriptData = scriptData + "," + details[0] + ";" + details[1];
                }
            }
            else
            {
                // Client ids are the part before '-', wrapped in single quotes for an SQL IN list.
                // For example, "Clients~C01-Smith;Smith,C02-Jones;Jones" gives Client
                // "'C01','C02'" and the reply "Clients~'C01';Smith,'C02';Jones".
                string[] details = idlist[i].Split(';');
                string[] namess = details[0].Split('-');
                if (strClients == "")
                {
                    if (comp[0] == "EM")
                    {
                        strClients = namess[0];
                        scriptData = "'" + namess[0] + "';" + details[1];
                    }
                    else
                    {
                        strClients = "'" + namess[0] + "'";
                        scriptData = "'" + namess[0] + "';" + details[1];
                    }
                }
                else
                {
                    if (comp[0] == "EM")
                    {
                        strClients = strClients + "," + namess[0];
                        scriptData = scriptData + ",'" + namess[0] + "';" + details[1];
                    }
                    else
                    {
                        strClients = strClients + ",'" + namess[0] + "'";
                        scriptData = scriptData + ",'" + namess[0] + "';" + details[1];
                    }
                }
            }
        }
        // Each kind stores its list in its own field and echoes it back prefixed with the kind
        // name, so the client script can tell which filter answered.
        if (comp[0] == "Clients")
        {
            Client = strClients;
            data = "Clients~" + scriptData;
        }
        if (comp[0] == "Group")
        {
            Group = strClients;
            data = "Group~" + Group;
        }
        if (comp[0] == "Branch")
        {
            Branch = strClients;
            data = "Branch~" + Branch;
         }
        if (comp[0] == "EM")
        {
            SubClients = strClients;
        }
        if (comp[0] == "SubAccount")
        {
            SubAcID = strClients;
            data = "SubAccount~" + SubAcID;
        }
        #endregion
    }
    /// <summary>
    /// Filled by SetPropertiesValue and passed as parameters to GeneratePayoutVoucher by
    /// procedure().
    /// </summary>
    private string GroupBy = string.Empty;
    private string GroupByID = string.Empty;
    private string GroupByType = string.Empty;
    private string Company = string.Empty;
    private string DateFor = string.Empty;
    private string FinYear = string.Empty;
    private string MainAc = string.Empty;
    private string SubLedgerType = string.Empty;
    private string SubAcID = string.Empty;
    /// <summary>
    /// Built at field initialization, so it is already available when Page_PreInit runs.
    /// </summary>
    private DBEngine oDBEngine = new DBEngine(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]);
    private DataSet ds = new DataSet();
    private DataTable dtEmail = new DataTable();
    private string footerTxt = "";
    private string EmailHtmal = "";
    private DataTable Distinctgroup = new DataTable();
    private DataTable dt = new DataTable();
    private DataTable DtGrid = new DataTable();

    #region procedure
    /// <summary>
    /// Gathers procedure inputs from Session, the date box and hidden fields. It then picks GroupBy
    /// (BRANCH, GROUP, CLIENT or SUBAC) and GroupByID, which is either "ALL", an id list, or an
    /// "Error:…" marker from GetGroupById.
    /// </summary>
    private void SetPropertiesValue()
    {
        Company = Session["LastCompany"].ToString();
        FinYear = Session["LastFinYear"].ToString();
        // The date goes to the procedure as yyyy-MM-dd text. If the date box is empty,
        // Convert.ToDateTime(null) yields DateTime.MinValue.
        DateFor = Convert.ToDateTime(dtFor.Value).ToString("yyyy-MM-dd");
        MainAc = HdnMainAcCode.Value;
        SubLedgerType = HdnSubLedgerType.Value.Trim();

        if (!rdSubAcSelected.Checked)
        {
            #region Branch
            // Index 0 means branch-wise and index 1 group-wise. Any other index leaves GroupBy
            // empty, which PageValidation handles in its last branch.
            if (ddlGroup.SelectedIndex == 0)
            {
                GroupBy = "BRANCH";
                if (rdbranchAll.Checked)
                {
                    GroupByID = "ALL";
                }
                else
                {
                    GroupByID = GetGroupById("EP", GroupBy);
                }
                GroupByType = "";
            }
            #endregion
            #region Group
            else if (ddlGroup.SelectedIndex == 1)
            {
                GroupBy = "GROUP";
                if (rdddlgrouptypeAll.Checked)
                {
                    GroupByID = "ALL";
                }
                else
                {
                    GroupByID = GetGroupById("EP", GroupBy);
                }
                // Index 0 is the "Select GroupType" placeholder added by BindGroup, so GroupByType
                // stays empty unless a real type is chosen.
                if (ddlgrouptype.SelectedIndex != 0)
                {
                    GroupByType = ddlgrouptype.SelectedValue.Trim();
                }
            }
            #endregion
        }
        else
        {
            // The sub-ledger type decides whether ids come from HdnClient (CLIENT) or come raw
            // from HdnSubAc (SUBAC).
            if (SubLedgerType == "CUSTOMERS")
            {
                GroupBy = "CLIENT";
                if (rdSubAcAll.Checked)
                {
                    GroupByID = "ALL";
                }
                else
                {
                    GroupByID = GetGroupById("EP", GroupBy);
                }
                GroupByType = "";
            }
            else
            {
                GroupBy = "SUBAC";
                if (rdSubAcAll.Checked)
                {
                    GroupByID = "ALL";
                }
                else
                {
                    GroupByID = GetGroupById("EP", GroupBy);
                }
                GroupByType = "";
            }// Sub Ac
        }
    }

    /// <summary>
    /// An empty string means the inputs are usable. A message is returned only when GroupByID
    /// begins with the "Error" prefix that GetGroupById writes for an empty hidden field; "ALL" and
    /// id lists pass.
    /// </summary>
    private string PageValidation()
    {
        string strReturn = string.Empty;
        #region Branch Wise
        if (GroupBy == "BRANCH")
        {
            if (GroupByID != "" && strReturn == string.Empty)
            {
                if (GroupByID.Split(':')[0] == "Error")
                {
                    strReturn = "There is No Proper Branch Selection!!!";
                }
            }
        }
        #endregion
        #region Group Wise
        else if (GroupBy == "GROUP")
        {
            if (GroupByID != "" && strReturn == string.Empty)
            {
                if (GroupByID.Split(':')[0] == "Error")
                {
                    strReturn = "There is No Proper Group Selection!!!";
                }
            }
        }
        #endregion
        #region Client Wise
        else
        {
            if (GroupByID != "" && strReturn == string.Empty)
            {
                if (GroupByID.Split(':')[0] == "Error")
                {
                    strReturn = "There is No Proper Accounts Selection!!!";
                }
            }
        }
        #endregion
        return strReturn;
    }

    /// <summary>
    /// Turns the hidden field for the chosen kind into a comma list of ids. An empty field gives
    /// "Error:&lt;kind&gt;", which PageValidation then catches.
    /// </summary>
    private string GetGroupById(string WhichCall, string GroupBy)
    {
        string GroupByID = string.Empty;
        #region Branch
        if (GroupBy == "BRANCH")
        {
            string ReplaceBranchID = string.Empty;
            GroupByID = string.Empty;
            if (HdnBranch.Value.Trim() != "")
            {
                // HdnBranch entries are split on '^'. The id is the text before '!' and then
                // before '~', so "12~North!x^15~South!y" becomes "12,15".
                string[] BranchIDs = HdnBranch.Value.Trim().Split('^');
                foreach (string aBranch in BranchIDs)
                {
                    string[] aBranch1 = aBranch.Split('!');
                    string[] aBranchID = aBranch1[0].Split('~');
                    if (GroupByID == "")
                    {
                        GroupByID = aBranchID[0];      // Appending Branchid with ,
                    }
                    else
                    {
                        GroupByID = GroupByID + "," + aBranchID[0];      // Appending Branchid with ,
                    }
                }
            }
            else
            {
                GroupByID = "Error:Branch";                // Branch Id is NULL
            }
        }
        #endregion
        #region Group
        else if (GroupBy == "GROUP")
        {
            string ReplaceGroupID = string.Empty;
            GroupByID = string.Empty;
            if (HdnGroup.Value.Trim() != "")
            {
                // HdnGroup entries are split on '^' and the id is the text before '~', so
                // "3~A^4~B" becomes "3,4".
                string[] GroupIDs = HdnGroup.Value.Trim().Split('^');
                for (int i = 0; i < GroupIDs.Length; i++)
                {
                    string[] aGroup1 = GroupIDs[i].Split('~');
                    if (GroupByID == "")
                    {
                        GroupByID = aGroup1[0];
                    }
                    else
                    {
                        GroupByID = GroupByID + "," + aGroup1[0];
                    }
                }
            }
            else
            {
                GroupByID = "Error:Group";                  // Group Id is NULL
            }
        }
        #endregion
        #region Client
        else if (GroupBy == "CLIENT")
        {
            string ReplaceClientID = string.Empty;
            GroupByID = string.Empty;
            if (HdnClient.Value.Trim() != "")
            {
                // HdnClient uses the callback's "'id';text,…" layout. The id before each ';' is
                // kept, so "'C01';Smith,'C02';Jones" becomes "'C01','C02'".
                string[] ClientIDs = HdnClient.Value.Trim().Split(',');
                for (int i = 0; i < ClientIDs.Length; i++)
                {
                    if (GroupByID == "")
                    {
                        GroupByID = ClientIDs[i].Split(';')[0];      // Client ID
                    }
                    else
                    {
                        GroupByID = GroupByID + "," + ClientIDs[i].Split(';')[0];      // Client ID
                    }
                }
                // Stripping the quotes turns "'C01','C02'" into the bare list "C01,C02".
                GroupByID = GroupByID.Replace("'", "");
            }
            else
            {
                GroupByID = "Error:Client";        // Client Id is NULL
            }
        }
        #endregion
        else
        {
            GroupByID = string.Empty;
            if (HdnSubAc.Value.Trim() != "")
            {
                // The sub-account hidden value is passed through as is, with no splitting.
                GroupByID = HdnSubAc.Value.Trim();
            }
            else
            {
                GroupByID = "Error:SubAc";
            }
        }
        return GroupByID;
    }
    /// <summary>
    /// Fills the group-type list with distinct types and always puts a placeholder with value "0"
    /// at index 0. SetPropertiesValue treats that placeholder as "no type".
    /// </summary>
    public void BindGroup()
    {
        ddlgrouptype.Items.Clear();
        DataTable data1 = new DataTable();
        data1 = oDBEngine.GetDataTable("tbl_master_groupmaster", "distinct gpm_Type", null);
        if (data1.Rows.Count > 0)
        {
            ddlgrouptype.DataSource = data1;
            ddlgrouptype.DataTextField = "gpm_Type";
            ddlgrouptype.DataValueField = "gpm_Type";
            ddlgrouptype.DataBind();
            ddlgrouptype.Items.Insert(0, new ListItem("Select GroupType", "0"));
            data1.Dispose();
        }
        else
        {
            ddlgrouptype.Items.Insert(0, new ListItem("Select GroupType", "0"));
        }
    }

    protected void btnhide_Click(object sender, EventArgs e)
    {
        // Group types are loaded only when group mode "1" is selected and no group list has been
        // set in this request.
        if (ddlGroup.SelectedItem.Value.ToString() == "1" && Group == null)
        {
            BindGroup();
        }
    }
    /// <summary>
    /// For "all branches", Branch is built from the comma list in Session["userbranchHierarchy"].
    /// Ids are appended to any value Branch already holds.
    /// </summary>
    private void fn_branch()
    {
        if (rdbranchAll.Checked == true)
        {
            DataTable branch = oDBEngine.GetDataTable("tbl_master_branch", "branch_id", "branch_id in(" + Session["userbranchHierarchy"].ToString() + ")");
            if (branch.Rows.Count > 0)
            {
                for (int i = 0; i < branch.Rows.Count; i++)
                {
                    if (Branch == null)
                    {
                        Branch = branch.Rows[i][0].ToString();
                    }
                    else
                    {
                        Branch = Branch + "," + branch.Rows[i][0].ToString();
                    }
                }
            }
        }
    }
    /// <summary>
    /// SetPropertiesValue has to run first, because PageValidation reads the fields it fills. The
    /// return value is always null, so callers read ViewState["bill"] instead.
    /// </summary>
    private DataSet procedure()
    {
        SetPropertiesValue();
        if (PageValidation() == string.Empty)
        {
            string[] procemails = { "CompanyId", "FinYear", "MainAc", "SubLedgerType", "ForDate", "GrpType", "GrpSubType", "ClBrGrpIds", "PayableAmtGT", "CurrentSegment" };
            // All ten parameters are sent as varchar ("V"), in the same order as the names.
            string[] types = { "V", "V", "V", "V", "V", "V", "V", "V", "V", "V" };
            // The amount threshold is passed as the raw text of txtAmntGreaterThan, with no
            // parsing here.
            string[] values = { Company, FinYear, MainAc, SubLedgerType, DateFor, GroupBy, GroupByType, GroupByID, txtAmntGreaterThan.Text, Session["UserSegId"].ToString() };
            ViewState["bill"] = SQLProcedures.SelectProcedureArrDS("GeneratePayoutVoucher", procemails, types, values);
        }
        else
        {
            // Clearing the stored result on a validation failure makes btn_show_Click report "No
            // Record Found" instead of showing old rows.
            ViewState["bill"] = null;
        }
        return null;
    }
    #endregion
    protected void btn_show_Click(object sender, EventArgs e)
    {
        if (Session["userid"] == null) return;
        procedure();
        // The result is read back from ViewState because procedure() itself returns null. Only the
        // first table of the DataSet is used.
        ds = (DataSet)ViewState["bill"];
        if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
        {
            gridbind(ds.Tables[0]);
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "Filter", "Filter();", true);
            ScriptManager.RegisterStartupScript(this, this.GetType(), "JScript5", "alert('No Record Found !!');", true);
        }
    }
    /// <summary>
    /// Rebuilds the result into six columns: Payable becomes a formatted string for display, and
    /// Paying a decimal the user can edit.
    /// </summary>
    private void gridbind(DataTable dt)
    {
        DtGrid = new DataTable();
        DtGrid.Columns.Add("MainAc", System.Type.GetType("System.String"));
        DtGrid.Columns.Add("SubAc", System.Type.GetType("System.String"));
        DtGrid.Columns.Add("Name", System.Type.GetType("System.String"));
        DtGrid.Columns.Add("UCC", System.Type.GetType("System.String"));
        DtGrid.Columns.Add("Payable", System.Type.GetType("System.String"));
        DtGrid.Columns.Add("Paying", typeof(decimal));

        for (int i = 0; i < dt.Rows.Count; i++)
        {
            DataRow dr = DtGrid.NewRow();
            // Convert.ToDecimal on the string parses with the current culture, so the procedure's
            // Payable must be text readable in that culture.
            decimal valu = Convert.ToDecimal(dt.Rows[i]["Payable"].ToString());
            string wl = oconverter.getFormattedvaluewithoriginalsign(Convert.ToDecimal(dt.Rows[i]["Payable"].ToString()));
            dr["MainAc"] = dt.Rows[i]["MainAc"].ToString();
            dr["SubAc"] = dt.Rows[i]["SubAc"].ToString();
            dr["Name"] = dt.Rows[i]["Name"].ToString();
            dr["UCC"] = dt.Rows[i]["UCC"].ToString();
            dr["Payable"] = wl;
            // Math.Round rounds halves to even by default, so 12.345 becomes 12.34 and 12.355
            // becomes 12.36.
            dr["Paying"] = Math.Round(valu,2);
            DtGrid.Rows.Add(dr);
        }
        grdBilling.DataSource = DtGrid;
        grdBilling.DataBind();
        if(DtGrid.Rows.Count>0)
        {

            // Column 5 is shown only for mode C, the mode in which btnGenerate_Click reads a
            // cheque number from each row.
            if(ddlPMode.SelectedItem.Value=="C")
            { grdBilling.Columns[5].Visible=true; }
            else
            { grdBilling.Columns[5].Visible=false; }
            grdBilling.FooterRow.Cells[1].Text = "Total";
            grdBilling.FooterRow.Cells[0].HorizontalAlign = HorizontalAlign.Left; ;
            grdBilling.FooterRow.Cells[1].HorizontalAlign = HorizontalAlign.Right;
            grdBilling.FooterRow.Cells[2].ForeColor = System.Drawing.Color.White;
            grdBilling.FooterRow.Cells[2].ForeColor = System.Drawing.Color.White;
            grdBilling.FooterRow.Cells[1].Font.Bold = true;
            grdBilling.FooterRow.Cells[2].Font.Bold = true;
        }
        // Kept for ddlExport_SelectedIndexChanged, which exports this table and not the raw
        // procedure output.
        ViewState["DtGrid"] = DtGrid;
        // Sends the display form of the chosen date and runs the client line() script after
        // binding.
        string dt1 = oconverter.ArrangeDate2(dtFor.Value.ToString());
        ScriptManager.RegisterStartupScript(this, this.GetType(), "JSct", "displaydate('" + dt1 + "');", true);
        ScriptManager.RegisterStartupScript(this, this.GetType(), "line", "line();", true);
    }
    /// <summary>
    /// Gives each data row the id "row&lt;index&gt;" and a click handler that receives the total
    /// row count. The count is read from ViewState["bill"], so that data set must be present
    /// whenever rows are created.
    /// </summary>
    protected void grdBilling_RowCreated(object sender, GridViewRowEventArgs e)
    {
        ds = (DataSet)ViewState["bill"];
        string pageUrl = string.Empty;
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            pageUrl = "row" + e.Row.RowIndex;
            e.Row.Attributes.Add("id", "row" + e.Row.RowIndex);
            e.Row.Attributes.Add("onclick", "ChangeRowColor('" + pageUrl + "','" + ds.Tables[0].Rows.Count + "')");
        }
    }
    protected void Button1_Click(object sender, EventArgs e)
    {
    }
    protected void grdBilling_RowDataBound(Object sender, GridViewRowEventArgs e)
    {
        GridViewRow gr = e.Row;
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            // These lookups fetch the row's paying controls, but neither is changed here.
            TextBox txtpaying= (TextBox)gr.FindControl("txtPaying");
            Label lblpaying = (Label)gr.FindControl("lblPaying");
            
        }
        // The header's select-all checkbox passes its own ClientID to SelectAll, so the client
        // script can find it under the name ASP.NET generates.
        if (e.Row.RowType == DataControlRowType.Header)
        {
            ((CheckBox)e.Row.FindControl("cbSelectAll")).Attributes.Add("onclick", "javascript:SelectAll('" +
             ((CheckBox)e.Row.FindControl("cbSelectAll")).ClientID + "')");
        }
    }

    /// <summary>
    /// Static page method callable from script. It uses no page state, so it makes its own DBEngine
    /// and Converter.
    /// </summary>
    [System.Web.Services.WebMethod]
    public static string GetContactName(string custid)
    {
        string field1 = null;
        DBEngine obj = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
        Converter convg = new Converter();
        string[] customerarray = custid.Split('~');// spiting customerid ,effective date and segment ID
        // The argument is split on '~'. Part 0 is parsed as the date, part 1 is passed first, and
        // parts 3 and 2 follow in that order. Fewer than four parts, or a part 0 that is not a
        // date, throws.
        DataTable dt = obj.OpeningBalance(customerarray[1], null, Convert.ToDateTime(customerarray[0]), customerarray[3], customerarray[2]);

        // The first cell of the balance result is negated before formatting, so a stored -1500 is
        // shown as 1500.
        decimal balance = Convert.ToDecimal(dt.Rows[0][0].ToString()) * -1;
        field1 = convg.getFormattedvalue(balance);


        return field1;

    }
    /// <summary>
    /// Builds one voucher row per ticked grid row, skipping a row whose Paying text is "0" and
    /// skipping all rows when HdnMainAcCode is empty. It then sends the batch as XML to
    /// xmlCashBankInsert.
    /// </summary>
    protected void btnGenerate_Click(object sender, EventArgs e)
    {
        if (Session["userid"] == null) return;
        int m = 0;
        DataTable dtb = new DataTable();
        // These column names and types define the XML layout that xmlCashBankInsert receives, so
        // the two must stay in step.
        dtb.Columns.Add(new DataColumn("CashReportID", typeof(System.Int32)));
        dtb.Columns.Add(new DataColumn("CashBank_PayeeAccountID", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("CashBank_ID", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("CashBank_InstrumentDate1", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("CashBank_MainAccountID", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("SubAccountID", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("CashBank_InstrumentType", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("CashBank_InstrumentNumber", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("CashBank_InstrumentDate", typeof(System.DateTime)));
        dtb.Columns.Add(new DataColumn("CashBank_AmountWithdrawl", typeof(System.Decimal)));
        dtb.Columns.Add(new DataColumn("CashBank_AmountDeposit", typeof(System.Decimal)));
        dtb.Columns.Add(new DataColumn("LineNarration", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("IssuingBank", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("CustomerBank", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("AuthLetterRef", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("SubAccount1", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("MainAccount1", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("InstType1", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("Payee1", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("Bank", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("WithDrawl", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("Receipt", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("DraftYes", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("Type", typeof(System.Char)));
        dtb.Columns.Add(new DataColumn("Date", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("Segement", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("Branch", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("CashBankAccount", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("SettlementNo", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("SettlementType", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("Narration", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("UserID", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("BankValueDate", typeof(System.String)));
        dtb.Columns.Add(new DataColumn("ValueDate", typeof(System.String)));

        foreach (GridViewRow row in grdBilling.Rows)
        {
            Label cusid = (Label)row.FindControl("lblCusid");
            TextBox Paying = (TextBox)row.FindControl("txtPaying");
            TextBox txtchqno = (TextBox)row.FindControl("txtChqNo");
            CheckBox Delivery = (CheckBox)row.FindControl("ChkDelivery");
            if (Delivery.Checked && Paying.Text != "0" && HdnMainAcCode.Value.Trim() != string.Empty)
            {
                DataRow dtr = dtb.NewRow();
                // CashReportID counts only the rows that are included, starting at 1, so ticked
                // rows are numbered 1, 2, 3 with no gaps.
                m = m + 1;
                dtr["CashReportID"] = m.ToString();
                dtr["CashBank_PayeeAccountID"] = "0";
                dtr["CashBank_ID"] = "0";
                dtr["CashBank_InstrumentDate1"] = oconverter.ArrangeDate(Convert.ToDateTime(dtFor.Value.ToString()).ToShortDateString());
                // The main account id comes from HdnMainAc with quotes removed, while the
                // inclusion test above checks HdnMainAcCode.
                dtr["CashBank_MainAccountID"] = HdnMainAc.Value.Replace("'", "");
                dtr["SubAccountID"] = cusid.Text;
                // Mode E is marked as an electronic payment with no instrument number. Any other
                // mode is a cheque, whose number comes from the row's txtChqNo box.
                if (ddlPMode.SelectedItem.Value == "E")
                {
                    dtr["CashBank_InstrumentType"] = "E";
                    dtr["CashBank_InstrumentNumber"] = DBNull.Value;
                }
                else
                {
                    dtr["CashBank_InstrumentType"] = "C";
                    dtr["CashBank_InstrumentNumber"] = txtchqno.Text;
                }
                dtr["CashBank_InstrumentDate"] = dtFor.Value.ToString();
                // The text goes into a decimal column, and DataRow converts it on assignment, so
                // non-numeric input throws an ArgumentException.
                dtr["CashBank_AmountWithdrawl"] = Paying.Text;
                dtr["CashBank_AmountDeposit"] = "0.00";
                // In mode E, " (By NEFT)" is added to both this narration and Narration below.
                dtr["LineNarration"] = txtMainNarration.Text + (ddlPMode.SelectedItem.Value == "E" ? " (By NEFT)" : "");
                dtr["IssuingBank"] = "0";
                dtr["CustomerBank"] = "0";
                dtr["AuthLetterRef"] = "";
                dtr["SubAccount1"] = "";
                dtr["MainAccount1"] = "";
                dtr["InstType1"] = "";
                dtr["Payee1"] = "";
                dtr["Bank"] = "";
                dtr["WithDrawl"] = "";
                dtr["Receipt"] = "";
                dtr["DraftYes"] = "";
                // "P" marks the row as a payment, matching the amount set in the withdrawal column
                // with a zero deposit.
                dtr["Type"] = "P";  // Payment
                dtr["Date"] = dtFor.Value.ToString();
                dtr["Segement"] = Session["usersegid"].ToString();
                dtr["Branch"] = "1";
                dtr["CashBankAccount"] = ddlBankName.SelectedItem.Value;
                dtr["SettlementNo"] = "";
                dtr["SettlementType"] = "";
                dtr["Narration"] = txtLineNarration.Text + (ddlPMode.SelectedItem.Value == "E" ? " (By NEFT)" : "");
                dtr["UserID"] = Session["userid"].ToString();
                dtr["BankValueDate"] = "NA";
                dtr["ValueDate"] = "1900-01-01";
                dtb.Rows.Add(dtr);
            }
        }
        // The whole table travels as one XML parameter. With no qualifying rows, the procedure is
        // still called with an empty table.
        string dtbxml = oconverter.ConvertDataTableToXML(dtb);
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            using (SqlCommand command = new SqlCommand())
            {
                DataSet dt = new DataSet();
                command.Connection = con;
                command.CommandText = "xmlCashBankInsert";
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@cashBankData", dtbxml);
                command.Parameters.AddWithValue("@createuser", Session["userid"].ToString()); ;
                command.Parameters.AddWithValue("@finyear", HttpContext.Current.Session["LastFinYear"]);
                command.Parameters.AddWithValue("@compID", Session["LastCompany"].ToString());
                command.Parameters.AddWithValue("@CashBankName", ddlBankName.SelectedItem.Text);
                // The transaction date is parsed again from the date box, so an empty box throws
                // here before the call runs.
                command.Parameters.AddWithValue("@TDate", Convert.ToDateTime(dtFor.Value));
                command.Parameters.AddWithValue("@BRS", "0");

                // A timeout of 0 lets the procedure run with no time limit.
                command.CommandTimeout = 0;
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = command;
                // Fill opens the closed connection and closes it when it finishes. The filled
                // DataSet is not read afterwards.
                da.Fill(dt);

                // Registered only once Fill returns, so a failed insert never runs AfterInsert on
                // the client.
                ScriptManager.RegisterStartupScript(this, GetType(), "JS", "AfterInsert();", true);

            }
        }
    }
    protected void ddlExport_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (Session["userid"] == null) return;
        // The company name is the first cell of this lookup, so a missing company row throws at
        // the dr[0] line below.
        DataTable dt = oDBEngine.GetDataTable("tbl_master_company", "cmp_Name", " cmp_internalId='" + Session["LastCompany"].ToString() + "'");
        DataTable dtexcel = new DataTable();
        dtexcel.Columns.Add(new System.Data.DataColumn("Header", typeof(System.String)));
        DataRow dr = dtexcel.NewRow();
        dr[0] = dt.Rows[0][0].ToString();
        dtexcel.Rows.Add(dr);
        DataRow dr1 = dtexcel.NewRow();

        // Header rows are the company name, this title and two blank rows. The footer rows are two
        // blanks followed by the end-of-report line.
        dr1[0] = "Generate Payout For [" + oconverter.ArrangeDate2(dtFor.Value.ToString()) + "]";

        dtexcel.Rows.Add(dr1);
        DataRow dr2 = dtexcel.NewRow();
        dtexcel.Rows.Add(dr2);
        DataRow dr3 = dtexcel.NewRow();
        dtexcel.Rows.Add(dr3);
        DataTable dtexcel1 = new DataTable();
        dtexcel1.Columns.Add(new System.Data.DataColumn("Footer", typeof(System.String)));
        DataRow dr4 = dtexcel1.NewRow();
        dtexcel1.Rows.Add(dr4);
        DataRow dr5 = dtexcel1.NewRow();
        dtexcel1.Rows.Add(dr5);
        DataRow dr6 = dtexcel1.NewRow();
        dr6[0] = ("* * *  End Of Report * * *   ");
        dtexcel1.Rows.Add(dr6);
        DataTable DtE = new DataTable();
        // The export uses the grid table saved by gridbind, so Show must have run earlier in the
        // page's life.
        DtE = (DataTable)ViewState["DtGrid"];
        // Paying is dropped so the export holds only the formatted Payable figure.
        DtE.Columns.Remove("Paying");
        DtE.AcceptChanges();
        // "E" exports to Excel and "P" to PDF. Any other value writes nothing.
        if (ddlExport.SelectedItem.Value == "E")
        {
            objExcel.ExportToExcelforExcel(DtE, "Generate Payout For NSE-FO", "Closing Balance", dtexcel, dtexcel1);
        }
        else if (ddlExport.SelectedItem.Value == "P")
        {
            objExcel.ExportToPDF(DtE, "Generate Payout For NSE-FO", "Closing Balance", dtexcel, dtexcel1);
        }
    }
}
