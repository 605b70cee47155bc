public partial class management_Export_Trades
{
    protected global::DevExpress.Web.ASPxEditors.ASPxDateEdit DtFrom;
    protected global::DevExpress.Web.ASPxEditors.ASPxDateEdit DtTo;
    protected global::System.Web.UI.WebControls.DropDownList ddlGroup;
    protected global::System.Web.UI.WebControls.DropDownList ddlgrouptype;
    protected global::System.Web.UI.WebControls.RadioButton rdbranchclientAll;
    protected global::System.Web.UI.WebControls.RadioButton rdbranchclientSelected;
    protected global::System.Web.UI.WebControls.RadioButton rdbranchclientExcepted;
    protected global::System.Web.UI.WebControls.RadioButton rdddlgrouptypeAll;
    protected global::System.Web.UI.WebControls.RadioButton rdddlgrouptypeSelected;
    protected global::System.Web.UI.WebControls.RadioButton rdddlgrouptypeExcepted;
    protected global::System.Web.UI.WebControls.HiddenField HiddenField_Branch;
    protected global::System.Web.UI.WebControls.HiddenField HiddenField_Group;
    protected global::System.Web.UI.WebControls.HiddenField HiddenField_Client;
    protected global::System.Web.UI.WebControls.CheckBox ChkForSeparateFiles;
    protected global::System.Web.UI.WebControls.Button btnhide;
    protected global::System.Web.UI.WebControls.Button btnExport;
}
