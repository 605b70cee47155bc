public partial class management_ImportCTT_BSECOMM
{
    protected global::System.Web.UI.WebControls.FileUpload MarketStatsSelectFile;
    protected global::System.Web.UI.WebControls.Button BtnSave;
    protected global::System.Web.UI.WebControls.HiddenField hdfname;
    protected global::System.Web.UI.HtmlControls.HtmlTableRow trYesNo;
    protected global::System.Web.UI.WebControls.Button btnYes;
    protected global::System.Web.UI.WebControls.Button btnNo;
}
