public partial class management_cdslIssur
{
    protected global::DevExpress.Web.ASPxGridView.ASPxGridView gridProduct;
}
