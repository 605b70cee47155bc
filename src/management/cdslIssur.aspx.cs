/*
 * Passes the request URL to an access check before the page is built, queues client scripts on
 * each load, and answers the grid's custom callbacks by changing the filter settings of
 * gridProduct.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DevExpress.Web.ASPxGridView;

public partial class management_cdslIssur : System.Web.UI.Page
{
    DBEngine oDBEngine = new DBEngine(string.Empty);
    #region Page Events
    protected void Page_PreInit(object sender, EventArgs e)
    {
        String currenturl = HttpContext.Current.Request.Url.ToString();
        // Called in PreInit, so the check runs before Load and before any event handler on the
        // page.
        oDBEngine.Call_CheckPageaccessebility(currenturl);
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        if (System.Web.HttpContext.Current.Session["userid"] == null)
        {
            // Only the SignOff script is queued here; the rest of Page_Load still runs.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
        }
        // Queued on every request, postbacks included.
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "heightL", "<script>height();</script>");
    }
    #endregion

    protected void gridEquity_CustomCallback(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCustomCallbackEventArgs e)
    {
        // "s" turns on the filter row. "All" clears the filter expression. Both are checked
        // independently.
        if (e.Parameters == "s")
            gridProduct.Settings.ShowFilterRow = true;
        

        // A parameter other than "s" or "All" leaves the grid unchanged.
        if (e.Parameters == "All")
        {
            gridProduct.FilterExpression = string.Empty;
        }
    }
}
