/*
 * Lists excess-margin refund entries for a chosen date and scope, lets the user authorize ticked
 * rows, and exports a summary to Excel. The scope comes from the branch or group dropdowns, hidden
 * fields and radio buttons. RaiseCallbackEvent turns a picker selection sent by the client into a
 * comma list. btnshow_Click runs procedure, which fills the shared DataSet and keeps it in
 * ViewState. The grid row events and the export read that ViewState copy back, so Show has to run
 * before rows are clicked or exported. Process sends the ticked rows as XML to a second stored
 * procedure.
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
using System.Data.SqlClient;
public partial class management_AuthorizeExcessMarginRefund : System.Web.UI.Page, System.Web.UI.ICallbackEventHandler
{
    Converter oconverter = new Converter();
    /// <summary>
    /// All database helpers on this page use the DBConnectionDefault setting.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]);
    /// <summary>
    /// procedure fills this DataSet and saves it in ViewState. Later handlers on the same postback
    /// reassign it from ViewState rather than trusting the field.
    /// </summary>
    DataSet ds = new DataSet();
    ExcelFile objExcel = new ExcelFile();
    #region Page Events
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing session only queues the client-side SignOff script; the handlers that read
        // the session then do nothing.
        if (System.Web.HttpContext.Current.Session["userid"] == null)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
        }

        if (!IsPostBack)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript", "<script language='javascript'>Page_Load();</script>");
            // The release date defaults to the database's current date only on first load. On
            // postbacks it keeps whatever the user picked.
            QuaterlyDate.Date = oDBEngine.GetDate();
        }

        // Registers CallServer on every load, so client script can always reach
        // RaiseCallbackEvent. The reply is passed to the client ReceiveServerData.
        String cbReference = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
        String callbackScript = "function CallServer(arg, context)" + "{ " + cbReference + ";}";
        Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "CallServer", callbackScript, true);
    }
    #endregion
    #region Callback
    /// <summary>
    /// Expects "Kind~entry,entry,...", where each entry is "id;name". An entry without a ';' throws
    /// IndexOutOfRange. Example: "Group~12;North,15;South" gives "Group~12,15", and
    /// "Clients~C001-X;Ann,C002-Y;Bob" gives "Clients~'C001','C002'".
    /// </summary>
    void System.Web.UI.ICallbackEventHandler.RaiseCallbackEvent(String eventArgument)
    {
        String retMessage = eventArgument.ToString();
        String allselectedstatements = retMessage;
        String[] constraintsList = allselectedstatements.Split('~');

        String strClientId = constraintsList[1];
        String[] strClientList = strClientId.Split(',');
        String SqlString = "";
        String displayString = "";

        for (int i = 0; i < strClientList.Length; i++)
        {
            if (constraintsList[0] != "Clients")
            {
                String[] eachconstraints = strClientList[i].Split(';');
                if (SqlString == "")
                {
                    SqlString = eachconstraints[0];
                    displayString = eachconstraints[0] + ";" + eachconstraints[1];
                }
                else
                {
                    SqlString = SqlString + "," + eachconstraints[0];
                    displayString = displayString + "," + eachconstraints[0] + ";" + eachconstraints[1];
                }
            }
            else
            {
                // For clients, only the part before the first '-' is kept as the id, and it is
                // wrapped in single quotes.
                String[] eachconstraints = strClientList[i].Split(';');
                String[] clientid = eachconstraints[0].Split('-');

                if (SqlString == "")
                {
                    SqlString = "'" + clientid[0] + "'";
                    displayString = "'" + clientid[0] + "';" + eachconstraints[1];
                
                }

                else
                {
                    SqlString = SqlString + ",'" + clientid[0] + "'";
                    displayString = displayString + ",'" + clientid[0] + "';" + eachconstraints[1];
                }
            }
        }

        // Only the three kinds Clients, Group and Branch set data. Any other kind still builds the
        // unquoted list but leaves data unchanged.
        if (constraintsList[0] == "Clients")
        {
            data = "Clients~" + SqlString;
        }
        else if (constraintsList[0] == "Group")
        {
            data = "Group~" + SqlString;
        }
        else if (constraintsList[0] == "Branch")
        {
            data = "Branch~" + SqlString;
        }
    }

    /// <summary>
    /// Written by RaiseCallbackEvent and returned by GetCallbackResult. ASP.NET calls both on the
    /// same page instance for one callback.
    /// </summary>
    String data;
    String System.Web.UI.ICallbackEventHandler.GetCallbackResult()
    {
        return data;
    }

    #endregion
    protected void btnhide_Click(object sender, EventArgs e)
    {
        // Group types are loaded only when the group option (value "1") is chosen and no group has
        // been picked yet in HiddenField_Group.
        if (ddlGroup.SelectedItem.Value.ToString().Trim() == "1" && HiddenField_Group.Value.ToString().Trim() == "")
        {
            BindGroup();
        }
                
    }
    /// <summary>
    /// Fills ddlgrouptype with the distinct gpm_Type values. Both branches put the placeholder
    /// "Select GroupType" with value "0" at index 0, so the list is never empty.
    /// </summary>
    public void BindGroup()
    {
        ddlgrouptype.Items.Clear();
        DataTable dt = oDBEngine.GetDataTable("tbl_master_groupmaster", "distinct gpm_Type",null);

        if (dt.Rows.Count > 0)
        {
            ddlgrouptype.DataSource = dt;
            ddlgrouptype.DataTextField = "gpm_Type";
            ddlgrouptype.DataValueField = "gpm_Type";
            ddlgrouptype.DataBind();
            ddlgrouptype.Items.Insert(0, new ListItem("Select GroupType", "0"));
            dt.Dispose();
        }
        else
        {
            ddlgrouptype.Items.Insert(0, new ListItem("Select GroupType", "0"));
        }
    }

    /// <summary>
    /// Runs the statement procedure and stores the result in ViewState["dataset"]. Table 0 feeds
    /// the grid and table 1 feeds the Excel export. Fill opens and closes the connection itself, so
    /// no explicit Open is needed.
    /// </summary>
    private void procedure()
    {
        using (SqlConnection con = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {           
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            cmd.CommandText = "[Process_ExcessMarginRefundStatementAuthorize]";
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("@fordate", Convert.ToDateTime(QuaterlyDate.Value));
            cmd.Parameters.AddWithValue("@CompanyID", Session["LastCompany"].ToString());
            cmd.Parameters.AddWithValue("@Segment", Session["usersegid"].ToString().Trim());
            cmd.Parameters.AddWithValue("@Finyear", System.Web.HttpContext.Current.Session["LastFinYear"].ToString().Trim());

            // Value "0" means branch mode. @Grptype is then "BRANCH" and @BranchHierchy carries
            // either the user's whole branch hierarchy or the branches in HiddenField_Branch.
            if (ddlGroup.SelectedItem.Value.ToString() == "0")
            {
                cmd.Parameters.AddWithValue("@Grptype", "BRANCH");
                if (rdbranchAll.Checked)
                {
                    cmd.Parameters.AddWithValue("@BranchHierchy", System.Web.HttpContext.Current.Session["userbranchHierarchy"].ToString());
                    cmd.Parameters.AddWithValue("@Grpval", System.Web.HttpContext.Current.Session["userbranchHierarchy"].ToString());
                }
                else
                {                    
                    // With specific branches chosen, the branch list travels in @BranchHierchy,
                    // while @Grpval is fixed to "ALL".
                    cmd.Parameters.AddWithValue("@BranchHierchy", HiddenField_Branch.Value.ToString().Trim());
                    cmd.Parameters.AddWithValue("@Grpval", "ALL");
                }
            }
            else
            {
                // Group mode sends the selected group type's text, limits branches to the user's
                // hierarchy, and passes "ALL" or the picked groups from HiddenField_Group.
                cmd.Parameters.AddWithValue("@Grptype", ddlgrouptype.SelectedItem.Text.ToString().Trim());
                cmd.Parameters.AddWithValue("@BranchHierchy", System.Web.HttpContext.Current.Session["userbranchHierarchy"].ToString());
                if (rdddlgrouptypeAll.Checked)
                {
                    cmd.Parameters.AddWithValue("@Grpval", "ALL");
                }
                else
                {
                    cmd.Parameters.AddWithValue("@Grpval", HiddenField_Group.Value.ToString().Trim());
                }
            }

            // Client filter is independent of branch or group mode: "ALL" or the list held in
            // HiddenField_Client.
            if (rdbClientALL.Checked)
            {
                cmd.Parameters.AddWithValue("@ClientId", "ALL");
            }
            else
            {
                cmd.Parameters.AddWithValue("@ClientId", HiddenField_Client.Value.ToString().Trim());
            }
   
            cmd.Parameters.AddWithValue("@LoginUser", System.Web.HttpContext.Current.Session["userid"].ToString().Trim());

            SqlDataAdapter da = new SqlDataAdapter();
            da.SelectCommand = cmd;
            // A timeout of 0 lets the procedure run without a time limit.
            cmd.CommandTimeout = 0;
            // Reset drops the tables from any earlier run so table indexes 0 and 1 refer to this
            // result.
            ds.Reset();
            da.Fill(ds);
            da.Dispose();
            // Stored in ViewState so RowCreated, Process and the export can use the rows on later
            // postbacks without re-running the query.
            this.ViewState["dataset"] = ds;
         }
    }
    protected void btnshow_Click(object sender, EventArgs e)
    {
        if (Session["userid"] == null) return;
        procedure();
        ds = (DataSet)ViewState["dataset"];
        // FnGenerate(2) is sent when rows exist and FnGenerate(1) when table 0 is empty. In the
        // empty case the grid is not rebound.
        if (ds.Tables[0].Rows.Count > 0)
        {
            gridbind(ds);
            ScriptManager.RegisterStartupScript(this, GetType(), "FnGenerate", "FnGenerate(2);", true);
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "FnGenerate", "FnGenerate(1);", true);
        }
    }
    /// <summary>
    /// Binds table 0 to the grid and writes a one-line banner above it showing the release date,
    /// for example "Release From : 05-Mar-2024".
    /// </summary>
    private void gridbind(DataSet ds)
    {
        grdAuthorized.DataSource = ds.Tables[0];
        grdAuthorized.DataBind();

        string str = string.Empty;
        // Convert.ToChar(34) yields a double-quote character, used here to quote the HTML
        // attribute values.
        str = "<table width=\"50%\" border=" + Convert.ToChar(34) + 1 + Convert.ToChar(34) + " cellpadding=" + 0 + " cellspacing=" + 0 + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";
        str = str + "<tr style=" + Convert.ToChar(34) + "background-color:lavender ;text-align:left" + Convert.ToChar(34) + ">";
        str = str + " <b>Release From : </b> " + QuaterlyDate.Date.ToString("dd-MMM-yyyy") + "</td>";
        str = str + "</tr>";
        str = str + "</table>";

        divdisplay.InnerHtml = str;
    }
    /// <summary>
    /// Gives each data row an id "row" plus its index and an onclick that also passes the total row
    /// count. For example, row 3 of 10 rows gets ChangeRowColor('row3','10'). The count comes from
    /// ViewState["dataset"], so that entry must exist whenever the grid is rebuilt.
    /// </summary>
    protected void grdAuthorized_RowCreated(object sender, GridViewRowEventArgs e)
    {
        string rowid = string.Empty;
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            rowid = "row" + (e.Row.RowIndex);
            e.Row.Attributes.Add("id", "row" + (e.Row.RowIndex));
            e.Row.Attributes.Add("onclick", "ChangeRowColor('" + rowid + "','" + ((DataSet)ViewState["dataset"]).Tables[0].Rows.Count + "')");

        }
    }
    protected void grdAuthorized_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            Label lblAuthorize = (Label)e.Row.FindControl("lblAuthorize");

            // Rows whose status is one of these four finished states lose their checkbox, so they
            // cannot be ticked for Process.
            if (lblAuthorize.Text.ToString().Trim() == "Completed" || lblAuthorize.Text.ToString().Trim() == "Funds Transfered" || lblAuthorize.Text.ToString().Trim() == "Stocks Transfered" || lblAuthorize.Text.ToString().Trim() == "Funds & Stocks Transfered")
            {
                CheckBox chkSelected = (CheckBox)e.Row.FindControl("chkSelected");
                chkSelected.Visible = false;
            }
        }
    }
    protected void btnAuthorize1_Click(object sender, EventArgs e)
    {
        Process();
    }
    protected void btnAuthorize2_Click(object sender, EventArgs e)
    {
        Process();
    }
    /// <summary>
    /// Collects every ticked row into a ReleaseId, CustomerID, AuthorizeType table, serializes it
    /// to XML and passes it to Process_ExcessMarginRefundAuthorize with the company, segment, year,
    /// date and user. With nothing ticked, an empty table is still sent.
    /// </summary>
    private void Process()
    {
        if (Session["userid"] == null) return;
        int retval = 0;
        System.Data.DataTable dt = new System.Data.DataTable();
        // Rows are filled by position below, so the column order here must match newrow[0], [1]
        // and [2].
        dt.Columns.Add(new System.Data.DataColumn("ReleaseId", typeof(string)));
        dt.Columns.Add(new System.Data.DataColumn("CustomerID", typeof(string)));
        dt.Columns.Add(new System.Data.DataColumn("AuthorizeType", typeof(string)));
                                               
        foreach (GridViewRow row in grdAuthorized.Rows)
        {
            Label lblReleaseId = (Label)row.FindControl("lblReleaseId");
            Label lblclientid = (Label)row.FindControl("lblclientid");
            Label lblAuthorize = (Label)row.FindControl("lblAuthorize");            
            CheckBox chkSelected = (CheckBox)row.FindControl("chkSelected");            
            if (chkSelected.Checked)
            {
                System.Data.DataRow newrow = dt.NewRow();
                newrow[0] = lblReleaseId.Text.ToString().Trim();
                newrow[1] = lblclientid.Text.ToString().Trim();
                // The row's status text is sent as AuthorizeType.
                newrow[2] = lblAuthorize.Text.ToString().Trim();
                dt.Rows.Add(newrow);
            }
        }

        String xmlData = oconverter.ConvertDataTableToXML(dt);

        String strConn = ConfigurationManager.AppSettings["DBConnectionDefault"];
        using (SqlConnection cn = new SqlConnection(strConn))
        {
            cn.Open();

            SqlCommand cmd = new SqlCommand("Process_ExcessMarginRefundAuthorize", cn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@ExcessMarginRefundData", xmlData);
            cmd.Parameters.AddWithValue("@Finyear", Session["LastFinYear"].ToString().Trim());
            cmd.Parameters.AddWithValue("@CompanyID", Session["LastCompany"].ToString().Trim());
            cmd.Parameters.AddWithValue("@Segment", Session["usersegid"].ToString().Trim());
            cmd.Parameters.AddWithValue("@Fordate", Convert.ToDateTime(QuaterlyDate.Value));
            cmd.Parameters.AddWithValue("@CreateUser", Session["userid"].ToString());
            // ExecuteNonQuery returns the count of affected rows. The success alert appears only
            // when that count is above 0, and nothing is shown otherwise.
            retval = cmd.ExecuteNonQuery();
            cn.Close();
        }

        if (retval > 0)
        {
           ScriptManager.RegisterStartupScript(this, GetType(), "alertstatus", "alertstatus('Processing Successfully !!');", true);

        }

    }
    /// <summary>
    /// Exports table 1 of the stored result, not the grid's table 0. The header is the company
    /// name, the filter line and two blank rows. The footer is two blank rows and an end marker.
    /// </summary>
    protected void cmbExport_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (Session["userid"] == null) return;
        ds = (DataSet)ViewState["dataset"];
        // Copy keeps the ViewState DataSet unchanged by the export.
        DataTable dt = ds.Tables[1].Copy();
        String Filter = null;

        Filter = "Release From  : " + QuaterlyDate.Text.ToString().Trim();

        DataTable HeaderTable = new DataTable();
        DataTable FooterTable = new DataTable();

        // Single quotes in the company id are doubled for the filter string. Rows[0] assumes the
        // company row exists.
        DataTable dtAddress = oDBEngine.GetDataTable("tbl_master_company", "cmp_Name", " cmp_internalId='" + Session["LastCompany"].ToString().Replace("'", "''") + "'");

        HeaderTable.Columns.Add(new DataColumn("Header", typeof(string)));

        DataRow HeaderR1 = HeaderTable.NewRow();
        HeaderR1[0] = dtAddress.Rows[0][0].ToString();
        HeaderTable.Rows.Add(HeaderR1);

        DataRow r = HeaderTable.NewRow();

        r[0] = Filter.ToString().Trim();
        HeaderTable.Rows.Add(r);

        DataRow gap1 = HeaderTable.NewRow();
        HeaderTable.Rows.Add(gap1);

        DataRow gap2 = HeaderTable.NewRow();
        HeaderTable.Rows.Add(gap2);

        FooterTable.Columns.Add(new DataColumn("Footer", typeof(string)));

        DataRow gap3 = FooterTable.NewRow();
        FooterTable.Rows.Add(gap3);

        DataRow gap4 = FooterTable.NewRow();
        FooterTable.Rows.Add(gap4);

        DataRow r2 = FooterTable.NewRow();
        r2[0] = "* * *  End Of Report * * *   ";
        FooterTable.Rows.Add(r2);

        objExcel.ExportToExcelforExcel(dt, "Authorize Release Of Funds & Securities", "Client Total", HeaderTable, FooterTable);

    }
}
