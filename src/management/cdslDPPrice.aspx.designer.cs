public partial class management_cdslDPPrice
{
    protected global::System.Web.UI.WebControls.FileUpload OFDSelectFile;
    protected global::System.Web.UI.WebControls.Button BtnSave;
    protected global::System.Web.UI.WebControls.Label importstatus;
}
