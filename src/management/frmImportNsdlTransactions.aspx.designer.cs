public partial class management_frmImportNsdlTransactions
{
    protected global::System.Web.UI.WebControls.FileUpload FileUpload1;
    protected global::System.Web.UI.WebControls.DropDownList ddlVersion;
    protected global::System.Web.UI.WebControls.Button btnImport;
    protected global::System.Web.UI.WebControls.Label lblImportStatus;
}
