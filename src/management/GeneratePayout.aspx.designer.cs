public partial class management_GeneratePayout
{
    protected global::DevExpress.Web.ASPxEditors.ASPxDateEdit dtFor;
    protected global::System.Web.UI.WebControls.DropDownList ddlBankName;
    protected global::System.Web.UI.WebControls.DropDownList ddlGroup;
    protected global::System.Web.UI.WebControls.DropDownList ddlgrouptype;
    protected global::System.Web.UI.WebControls.RadioButton rdbranchAll;
    protected global::System.Web.UI.WebControls.RadioButton rdbranchSelected;
    protected global::System.Web.UI.WebControls.RadioButton rdddlgrouptypeAll;
    protected global::System.Web.UI.WebControls.RadioButton rdddlgrouptypeSelected;
    protected global::System.Web.UI.WebControls.RadioButton rdSubAcAll;
    protected global::System.Web.UI.WebControls.RadioButton rdSubAcSelected;
    protected global::System.Web.UI.WebControls.HiddenField HdnBranch;
    protected global::System.Web.UI.WebControls.HiddenField HdnGroup;
    protected global::System.Web.UI.WebControls.HiddenField HdnClient;
    protected global::System.Web.UI.WebControls.HiddenField HdnSubAc;
    protected global::System.Web.UI.WebControls.HiddenField HdnMainAc;
    protected global::System.Web.UI.WebControls.HiddenField HdnMainAcCode;
    protected global::System.Web.UI.WebControls.HiddenField HdnSubLedgerType;
    protected global::System.Web.UI.WebControls.TextBox txtAmntGreaterThan;
    protected global::System.Web.UI.WebControls.Button btn_show;
    protected global::System.Web.UI.WebControls.GridView grdBilling;
    protected global::System.Web.UI.WebControls.DropDownList ddlPMode;
    protected global::System.Web.UI.WebControls.TextBox txtMainNarration;
    protected global::System.Web.UI.WebControls.TextBox txtLineNarration;
    protected global::System.Web.UI.WebControls.Button btnGenerate;
    protected global::System.Web.UI.WebControls.DropDownList ddlExport;
    protected global::System.Web.UI.WebControls.Button Button1;
}
