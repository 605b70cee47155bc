// Sign-in stand-in: the program's own sign-in is missing and is not rebuilt. This page takes a
// user of tbl_master_user without a password and fills the Session keys the pages read.
using System;
using System.Data;
using System.Web.UI;

public partial class Login : Page
{
    protected System.Web.UI.WebControls.Label lblMessage;
    protected System.Web.UI.WebControls.Label lblUser;
    protected System.Web.UI.WebControls.DropDownList ddlUser;
    protected System.Web.UI.WebControls.DropDownList ddlSegment;
    protected System.Web.UI.WebControls.PlaceHolder phPages;

    private readonly DBEngine oDBEngine = new DBEngine(string.Empty);

    protected void Page_Load(object sender, EventArgs e)
    {
        // Lists are bound only on the first request; postbacks restore them from view state with
        // the user's choices.
        if (IsPostBack)
            return;
        if (Request.QueryString["denied"] != null)
            lblMessage.Text = "You have no right to " + Request.QueryString["denied"] + ".";
        ddlUser.DataSource = oDBEngine.GetDataTable("tbl_master_user", "user_id, user_name", null);
        ddlUser.DataBind();
        ddlSegment.DataSource = oDBEngine.GetDataTable("tbl_master_segment", "seg_id, seg_name", null);
        ddlSegment.DataBind();
    }

    protected void btnSignIn_Click(object sender, EventArgs e)
    {
        // Clearing first keeps keys of a previous sign-in out of the new session.
        Session.Clear();
        string user = ddlUser.SelectedValue;
        // Rows[0] requires the user to have a tbl_trans_Lastsegment row; int.Parse makes a
        // non-numeric id throw before any query runs.
        DataRow last = oDBEngine.GetDataTable("tbl_trans_Lastsegment join tbl_master_user on user_id = ls_userid",
            "ls_lastCompany, ls_lastSegment, ls_lastFinYear, ls_lastSettlementNo, user_branchHierarchy", "ls_userid = " + int.Parse(user)).Rows[0];
        // No segment chosen falls back to the user's stored last segment.
        string segment = ddlSegment.SelectedValue == "" ? last["ls_lastSegment"].ToString() : ddlSegment.SelectedValue;
        string company = last["ls_lastCompany"].ToString();
        // A segment picked here becomes the user's last segment, which the pages read back.
        oDBEngine.SetFieldValue("tbl_trans_Lastsegment", "ls_lastSegment = " + int.Parse(segment), "ls_userid = " + int.Parse(user));
        // The company's exchange segment whose name is the segment's name, as ClearingFee finds it.
        string[,] internalId = oDBEngine.GetFieldValue("tbl_master_companyExchange",
            "exch_internalId", "exch_compId = '" + company.Replace("'", "''") + "' and isnull((select exh_shortName from tbl_master_exchange where exh_cntId = exch_exchId) + '-' + exch_segmentId, exch_membershipType)"
            + " in (select seg_name from tbl_master_segment where seg_id = " + int.Parse(segment) + ")", 1);
        // ls_lastFinYear is read as "Y1-Y2": FinYearEnd becomes 31 March of Y2 and the period
        // start 1 April of Y1.
        string[] finYear = last["ls_lastFinYear"].ToString().Split('-');
        DateTime today = oDBEngine.GetDate().Date;

        Session["userid"] = user;
        Session["LastCompany"] = company;
        Session["userlastsegment"] = segment;
        // The "n" no-match marker from GetFieldValue becomes "0"; the same id is stored under
        // three key spellings.
        Session["usersegid"] = Session["UserSegID"] = Session["UserSegId"] = internalId[0, 0] == "n" ? "0" : internalId[0, 0];
        Session["ExchangeSegmentID"] = segment;
        Session["LastFinYear"] = last["ls_lastFinYear"].ToString();
        Session["FinYearEnd"] = new DateTime(int.Parse(finYear[1]), 3, 31).ToString("yyyy-MM-dd");
        // Two yyyy-MM-dd dates joined by a comma: the financial year's start and the database
        // server's today.
        Session["StartdateFundsPayindate"] = new DateTime(int.Parse(finYear[0]), 4, 1).ToString("yyyy-MM-dd") + "," + today.ToString("yyyy-MM-dd");
        Session["userbranchHierarchy"] = last["user_branchHierarchy"].ToString();
        Session["LastSettNo"] = last["ls_lastSettlementNo"].ToString();
        // FindByValue returns null when the fallback segment is not in ddlSegment, and this line
        // then throws.
        lblUser.Text = ddlUser.SelectedItem.Text + " (" + ddlSegment.Items.FindByValue(segment).Text + ")";
        phPages.Visible = true;
    }
}
