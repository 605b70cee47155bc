public partial class management_CfSettingsMain
{
    protected global::System.Web.UI.WebControls.Label lblName;
    protected global::System.Web.UI.WebControls.Label lblCompSegmentName;
    protected global::DevExpress.Web.ASPxEditors.ASPxDateEdit Dateedit;
    protected global::DevExpress.Web.ASPxEditors.ASPxComboBox ddlMode;
    protected global::DevExpress.Web.ASPxEditors.ASPxComboBox ddlpositiontype;
    protected global::DevExpress.Web.ASPxEditors.ASPxComboBox ddlcomroundpattern;
    protected global::DevExpress.Web.ASPxEditors.ASPxComboBox ddlChangeOn;
    protected global::DevExpress.Web.ASPxEditors.ASPxComboBox ddlmtmGenerate;
    protected global::System.Web.UI.WebControls.TextBox txtcommdecimal;
    protected global::System.Web.UI.WebControls.CheckBox ChkPostCharges;
    protected global::System.Web.UI.WebControls.HiddenField hddnaddurl;
    protected global::System.Web.UI.WebControls.HiddenField hddnclientid;
    protected global::System.Web.UI.WebControls.HiddenField hddncfid;
    protected global::System.Web.UI.WebControls.HiddenField hddnclientname;
    protected global::System.Web.UI.WebControls.Button btnSave;
    protected global::System.Web.UI.WebControls.Button btnCancel;
    protected global::DevExpress.Web.ASPxGridView.ASPxGridView CFDetailGrid;
    protected global::System.Web.UI.WebControls.SqlDataSource CFDetailDataSource;
}
