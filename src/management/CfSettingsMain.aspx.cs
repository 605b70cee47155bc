/*
 * Code-behind for a page that edits one configuration header row in Config_ScripMain for a client
 * or group, and lists its Config_ScripDetail rows in a grid. On the first non-postback load,
 * compsegment caches a company and segment label in ViewState. ShowFormCFSettingsMain then fills
 * the form, either with defaults or from the stored row, and ShowFormCFSettingsDetail binds the
 * grid. Query-string values (cfid, Addurl, clientid, clientname, ClientType) and the session keys
 * userid, LastCompany and usersegid drive every read and write. Saving either inserts the row
 * through a stored procedure or updates it with a built SET clause. The resulting ID is kept in
 * hddncfid, and grid callbacks look the header up again by client, company and segment.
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
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxCallbackPanel;
using System.Configuration;


public partial class management_CfSettingsMain : System.Web.UI.Page
{

    /// <summary>
    /// Shared data-access helper for the lookups and updates below, opened with the
    /// DBConnectionDefault connection string.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(ConfigurationSettings.AppSettings["DBConnectionDefault"]);
    /// <summary>
    /// Supplies the date display format applied to Dateedit on first load.
    /// </summary>
    Converter objConverter = new Converter(); 
    protected void Page_Load(object sender, EventArgs e)
    {
        // With no userid in session, the page only emits a client-side sign-off script and skips
        // all form setup.
        if (System.Web.HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
            return;
        }
        if (!IsPostBack)
        {
            // Must run before ShowFormCFSettingsMain, which reads the label this stores in
            // ViewState.
            compsegment();
            Dateedit.EditFormatString = objConverter.GetDateFormat("Date");
            hddnaddurl.Value = Request.QueryString["Addurl"].ToString();
            ShowFormCFSettingsMain();
            ShowFormCFSettingsDetail();
            hddnclientname.Value = Request.QueryString["clientname"].ToString();
            
        }
       

    }
    /// <summary>
    /// Doubles single quotes so a value can sit inside a quoted SQL literal; for example O'Neil
    /// becomes O''Neil. Null is passed through unchanged.
    /// </summary>
    private string SqlText(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }
    /// <summary>
    /// Builds a label of the form company-name [exchange-segment] from the session company and
    /// segment, and keeps it in ViewState so postbacks can still read it. The segment part joins
    /// the exchange short name and the segment id with a hyphen.
    /// </summary>
    private void compsegment()
    {
        string[,] cmpname;
        cmpname = oDBEngine.GetFieldValue("tbl_master_company", "cmp_Name", "cmp_internalid='" + Session["LastCompany"].ToString() + "'", 1);
        string[,] exchsegname;
        exchsegname = oDBEngine.GetFieldValue("tbl_master_companyExchange", "(select exh_shortName from [tbl_master_exchange] where exh_cntId=exch_exchId)+'-'+exch_segmentId as ID ", "exch_internalId=" + Session["usersegid"].ToString(), 1);
        ViewState["cmpnameandsegmentname"] = cmpname[0, 0] + " " + '[' + exchsegname[0, 0] + ']';
    }
    /// <summary>
    /// A cfid of "0" means no stored header exists yet, so the form gets fixed defaults: today's
    /// date and "1" for every option. Otherwise the twelve columns are read and mapped to controls
    /// by their position in the column list.
    /// </summary>
    protected void ShowFormCFSettingsMain()
    {
        if (Request.QueryString["cfid"].ToString().Trim() == "0")
        {
            lblName.Text = Request.QueryString["clientname"].ToString();
            lblCompSegmentName.Text = ViewState["cmpnameandsegmentname"].ToString();
            Dateedit.Value = Convert.ToDateTime(DateTime.Today);
            ddlMode.Value = "1";
            ddlpositiontype.Value = "1";
            txtcommdecimal.Text = "1"; 
            ddlcomroundpattern.Value = "1";
            ddlChangeOn.Value = "1";
            ddlmtmGenerate.Value = "1";
            hddnclientid.Value = Request.QueryString["clientid"].ToString();
            hddncfid.Value = Request.QueryString["cfid"].ToString();
        }
        else
        {
            string[,] items;
            items = oDBEngine.GetFieldValue("Config_ScripMain", "ScripMain_GroupID,ScripMain_CID,ScripMain_CompanyID,ScripMain_SegmentID,ScripMain_Mode,ScripMain_PositionType,ScripMain_Datefrom,ScripMain_Decimal,ScripMain_RoundPattern,ScripMain_PriceBasis,ScripMain_GenerateMTM,ScripMain_PostCharges", "ScripMain_ID='" + SqlText(Request.QueryString["cfid"].ToString()) + "'", 12);
            lblName.Text = Request.QueryString["clientname"].ToString();
            lblCompSegmentName.Text = ViewState["cmpnameandsegmentname"].ToString();
            // In ADD mode the stored date is ignored and today is shown, even though the other
            // fields come from the existing row.
            if (Request.QueryString["Addurl"].ToString() == "ADD")
            {
                Dateedit.Value = Convert.ToDateTime(DateTime.Today);
            }
            else
            {
                // An empty ScripMain_Datefrom also falls back to today.
                if (items[0, 6] != "")
                {
                    Dateedit.Value = Convert.ToDateTime(items[0, 6]);
                }
                else
                {
                    Dateedit.Value = Convert.ToDateTime(DateTime.Today);
                }
            }
            ddlMode.Value = items[0, 4];
            ddlpositiontype.Value = items[0, 5];
            txtcommdecimal.Text = items[0, 7]; 
            ddlcomroundpattern.Value = items[0, 8];
            // Column 9 is ScripMain_PriceBasis, which backs the ddlChangeOn control.
            ddlChangeOn.Value = items[0, 9];
            ddlmtmGenerate.Value = items[0, 10];
            // A stored "1" means post charges; any other value, including "2" as written by insert
            // and update, leaves the box unchecked.
            if (items[0, 11].ToString().Trim() == "1")
            {
                this.ChkPostCharges.Checked = true;
            }
            else
            {
                this.ChkPostCharges.Checked = false;
            }
            hddnclientid.Value = Request.QueryString["clientid"].ToString();
            hddncfid.Value = Request.QueryString["cfid"].ToString();
           
        }
    }
    /// <summary>
    /// Points the grid's data source at the detail rows of the header in the query-string cfid.
    /// Asset ID 0 is shown as All, and a slab code of '0' is shown as empty.
    /// </summary>
    protected void ShowFormCFSettingsDetail()
    {
        CFDetailDataSource.SelectCommand = "select ScripDetail_ID,case when ScripDetail_AssetID=0 then 'All' else (select isnull(rtrim(products_name),'')+' '+'['+isnull(rtrim(products_shortname),'')+']' From master_products where products_id=ScripDetail_AssetID) end as AssetName,CASE WHEN ScripDetail_SlabCode='0' THEN NULL ELSE ScripDetail_SlabCode END as ScripDetail_SlabCode,ScripDetail_Rate   from Config_ScripDetail,Config_ScripMain  where ScripDetail_MainID='" + SqlText(Request.QueryString["cfid"].ToString()) + "' and ScripDetail_MainID=ScripMain_ID";
        CFDetailGrid.DataBind();
    }

    private void insert()
    {
            String ConnectionString = ConfigurationSettings.AppSettings["DBConnectionDefault"];
        using (SqlConnection Conn = new SqlConnection(ConnectionString))
        {
            Conn.Open();
            SqlCommand cmd = new SqlCommand("[Insert_CFSettingsMainInsert]", Conn);
        
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@CFSettings_contactid", Request.QueryString["clientid"].ToString());

            cmd.Parameters.AddWithValue("@CFSettings_CompanyID", Session["LastCompany"].ToString());
            cmd.Parameters.AddWithValue("@CFSettings_Segment", Convert.ToInt32(Session["usersegid"].ToString()));
            cmd.Parameters.AddWithValue("@CFSettings_Mode", ddlMode.SelectedItem.Value.ToString());
            cmd.Parameters.AddWithValue("@CFSettings_PositionType", ddlpositiontype.SelectedItem.Value.ToString());
            cmd.Parameters.AddWithValue("@CFSettings_DateFrom", Convert.ToDateTime(Dateedit.Value));
            cmd.Parameters.AddWithValue("@CFSettings_CreateUser", Session["userid"].ToString());
            cmd.Parameters.AddWithValue("@CFSettings_ClientType", Request.QueryString["ClientType"].ToString());
            cmd.Parameters.AddWithValue("@CFSettings_Decimals", txtcommdecimal.Text.ToString());
            cmd.Parameters.AddWithValue("@CFSettings_RoundPattern", ddlcomroundpattern.SelectedItem.Value.ToString());
            cmd.Parameters.AddWithValue("@CFSettings_PriceBasis", ddlChangeOn.SelectedItem.Value.ToString());
            cmd.Parameters.AddWithValue("@CFSettings_MTM", ddlmtmGenerate.SelectedItem.Value.ToString());
            // Post charges are stored as "1" when checked and "2" when not.
            if (ChkPostCharges.Checked) 
            {
                cmd.Parameters.AddWithValue("@ScripMain_PostCharges", "1");                
            }
            else
            {
                cmd.Parameters.AddWithValue("@ScripMain_PostCharges", "2");
            }
            SqlParameter ResultId = new SqlParameter("@ResultId", SqlDbType.VarChar, 500);

            ResultId.Direction = ParameterDirection.Output;

            cmd.Parameters.Add(ResultId);
            // A timeout of 0 lets the procedure run without an ADO.NET time limit.
            cmd.CommandTimeout = 0;
            cmd.ExecuteNonQuery();
            hddncfid.Value = ResultId.Value.ToString();
        }
        // Runs only after the insert completes, prompting the user to add detail rows next.
        Page.ClientScript.RegisterStartupScript(this.GetType(), "js", "<script>alert('Please Add CF-Settings Detail !!!')</script>");
    }
    /// <summary>
    /// Rewrites the editable columns of one header row through SetFieldValue. Each value is quoted
    /// and passed through SqlText, except ScripMain_ModifyDateTime, which uses today's date at
    /// midnight in the server's default date-to-string format.
    /// </summary>
    private void update(string cfid)
    {
        String UpdateFields;
        
        UpdateFields = "[ScripMain_DateFrom]='" + SqlText(Dateedit.Value.ToString()) + "'";
        UpdateFields += ",[ScripMain_Mode]='" + SqlText(ddlMode.SelectedItem.Value.ToString()) + "'";
        UpdateFields += ",[ScripMain_PositionType]='" + SqlText(ddlpositiontype.SelectedItem.Value.ToString()) + "'";
        UpdateFields += ",ScripMain_ModifyUser='" + SqlText(Session["userid"].ToString()) + "'";
        UpdateFields += ",ScripMain_ModifyDateTime='" + Convert.ToDateTime(DateTime.Today) + "'";
        UpdateFields += ",ScripMain_Decimal='" + SqlText(txtcommdecimal.Text.ToString()) + "'";
        UpdateFields += ",ScripMain_RoundPattern='" + SqlText(ddlcomroundpattern.SelectedItem.Value.ToString()) + "'";
        UpdateFields += ",ScripMain_GenerateMTM='" + SqlText(ddlmtmGenerate.SelectedItem.Value.ToString()) + "'";
        UpdateFields += ",ScripMain_PriceBasis='" + SqlText(ddlChangeOn.SelectedItem.Value.ToString()) + "'";

        if (ChkPostCharges.Checked)
        {
            UpdateFields += ",ScripMain_PostCharges='1'";
        }
        else
        {
            UpdateFields += ",ScripMain_PostCharges='2'";
        }

        oDBEngine.SetFieldValue("[Config_ScripMain]", UpdateFields, "ScripMain_ID='" + SqlText(cfid) + "'");
        // Keeps the hidden ID in step with the row just saved, which in ADD mode may differ from
        // the query-string cfid.
        hddncfid.Value = cfid;
        Page.ClientScript.RegisterStartupScript(this.GetType(), "js", "<script>alert('Updated Successfully !!')</script>");
    }
    /// <summary>
    /// In ADD mode, an existing header for the same client or group, company and segment is reused
    /// rather than duplicated. The newest one, ordered by ScripMain_CreateDateTime, is updated;
    /// insert runs only when none is found.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        if (Session["userid"] == null) return;
        if (Request.QueryString["Addurl"].ToString().Trim() == "ADD")
        {
            string[,] AutoId = new string[0, 0];
            // Only the values Group and Client run a lookup; Group matches ScripMain_GroupID and
            // Client matches ScripMain_CID.
            if (Request.QueryString["ClientType"].ToString().Trim() == "Group")
            {
                AutoId = oDBEngine.GetFieldValue("Config_ScripMain", "top 1 ScripMain_ID", "ScripMain_GroupID='" + SqlText(Request.QueryString["clientid"].ToString()) + "' and ScripMain_CompanyID='" + Session["LastCompany"].ToString() + "' and ScripMain_SegmentID='" + Session["usersegid"].ToString() + "'", 1, "ScripMain_CreateDateTime desc");
            }
            if (Request.QueryString["ClientType"].ToString().Trim() == "Client")
            {
                AutoId = oDBEngine.GetFieldValue("Config_ScripMain", "top 1 ScripMain_ID", "ScripMain_CID='" + SqlText(Request.QueryString["clientid"].ToString()) + "' and ScripMain_CompanyID='" + Session["LastCompany"].ToString() + "' and ScripMain_SegmentID='" + Session["usersegid"].ToString() + "'", 1, "ScripMain_CreateDateTime desc");
            }

            // A first cell of "n" is treated here as no matching row.
            if (AutoId[0, 0] != "n")
            {
                update(AutoId[0, 0]);
            }
            else
            {
                insert();
            }
        }
        else if (Request.QueryString["Addurl"].ToString().Trim() == "Edit")
        {
            // Edit mode always updates the row named by the query-string cfid.
            update(Request.QueryString["cfid"].ToString());
        }
    }
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        // Closes the editor window that the parent page holds as editwin.
        Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript2", "<script>parent.editwin.close();</script>");
    }
    /// <summary>
    /// Rebinds the grid to the newest header for this client or group, company and segment, found
    /// the same way as in btnSave_Click. This lets the grid show detail rows after an ADD, when the
    /// query-string cfid may not name the saved header. When no header is found, the grid is left
    /// as it was.
    /// </summary>
    protected void CFDetailGrid_CustomCallback(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCustomCallbackEventArgs e)
    {
        if (Session["userid"] == null) return;
        string[,] AutoId = new string[0, 0];
        if (Request.QueryString["ClientType"].ToString().Trim() == "Group")
        {
            AutoId = oDBEngine.GetFieldValue("Config_ScripMain", "top 1 ScripMain_ID", "ScripMain_GroupID='" + SqlText(Request.QueryString["clientid"].ToString()) + "' and ScripMain_CompanyID='" + Session["LastCompany"].ToString() + "' and ScripMain_SegmentID='" + Session["usersegid"].ToString() + "'", 1, "ScripMain_CreateDateTime desc");
        }
        if (Request.QueryString["ClientType"].ToString().Trim() == "Client")
        {
            AutoId = oDBEngine.GetFieldValue("Config_ScripMain", "top 1 ScripMain_ID", "ScripMain_CID='" + SqlText(Request.QueryString["clientid"].ToString()) + "' and ScripMain_CompanyID='" + Session["LastCompany"].ToString() + "' and ScripMain_SegmentID='" + Session["usersegid"].ToString() + "'", 1, "ScripMain_CreateDateTime desc");
        }

        if (AutoId[0, 0] != "n")
        {
            CFDetailDataSource.SelectCommand = "select ScripDetail_ID,case when ScripDetail_AssetID=0 then 'All' else (select isnull(rtrim(products_name),'')+' '+'['+isnull(rtrim(products_shortname),'')+']' From master_products where products_id=ScripDetail_AssetID) end as AssetName,CASE WHEN ScripDetail_SlabCode='0' THEN NULL ELSE ScripDetail_SlabCode END as ScripDetail_SlabCode,ScripDetail_Rate   from Config_ScripDetail,Config_ScripMain  where ScripDetail_MainID= '" + SqlText(AutoId[0, 0].ToString().Trim()) + "' and ScripDetail_MainID=ScripMain_ID";
            CFDetailGrid.DataBind();
        }

    
    }
  
    protected void CFDetailGrid_RowDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e)
    {
        String strAutoNumber = e.Keys[0].ToString();
        String ConnectionString = ConfigurationSettings.AppSettings["DBConnectionDefault"];
        using (SqlConnection Conn = new SqlConnection(ConnectionString))
        {
            Conn.Open();
            SqlCommand cmd = new SqlCommand("[Delete_CFSettings]", Conn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@CFMain_ID", strAutoNumber);
                cmd.Parameters.AddWithValue("@Mode","Detail");
            cmd.ExecuteNonQuery();
        }
        // The grid is rebound here because the delete was done directly against the database
        // rather than by the data source.
        CFDetailGrid.DataBind();

        // Cancel row deleting operation.
        e.Cancel = true;

    }
}
