public partial class management_AuthorizeExcessMarginRefund
{
    protected global::DevExpress.Web.ASPxEditors.ASPxDateEdit QuaterlyDate;
    protected global::System.Web.UI.WebControls.DropDownList ddlGroup;
    protected global::System.Web.UI.WebControls.DropDownList ddlgrouptype;
    protected global::System.Web.UI.WebControls.RadioButton rdbranchAll;
    protected global::System.Web.UI.WebControls.RadioButton rdbranchSelected;
    protected global::System.Web.UI.WebControls.RadioButton rdddlgrouptypeAll;
    protected global::System.Web.UI.WebControls.RadioButton rdddlgrouptypeSelected;
    protected global::System.Web.UI.WebControls.RadioButton rdbClientALL;
    protected global::System.Web.UI.WebControls.RadioButton rdbClientSelected;
    protected global::System.Web.UI.WebControls.HiddenField HiddenField_Branch;
    protected global::System.Web.UI.WebControls.HiddenField HiddenField_Group;
    protected global::System.Web.UI.WebControls.HiddenField HiddenField_Client;
    protected global::System.Web.UI.WebControls.Button btnhide;
    protected global::System.Web.UI.WebControls.Button btnshow;
    protected global::System.Web.UI.WebControls.GridView grdAuthorized;
    protected global::System.Web.UI.WebControls.Button btnAuthorize1;
    protected global::System.Web.UI.WebControls.Button btnAuthorize2;
    protected global::System.Web.UI.WebControls.DropDownList cmbExport;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divdisplay;
}
