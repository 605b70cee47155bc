/*
 * Shows the clearing fee settings for the segment the user last selected, in a grid that can be
 * exported. Page_PreInit passes the request URL to an access check, and Page_Load then runs on
 * every request. If the session has no user, Page_Load calls the client SignOff script and stops.
 * Otherwise it looks up the exchange id for the segment, filters the data source query by it and
 * binds the grid. Grid callbacks clear the sort and rebind. The export combo writes the grid to
 * the response in the chosen format.
 */
namespace ASP {
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using DevExpress.Web.ASPxEditors;
    using DevExpress.Web.ASPxGridView;
    using DevExpress.Web.ASPxPager;
    
    
    public partial class management_ClearingFee : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
        
        protected DevExpress.Web.ASPxEditors.ASPxComboBox cmbExport;
        
        protected DevExpress.Web.ASPxGridView.ASPxGridView ServiceTaxGrid;
        
        protected System.Web.UI.WebControls.SqlDataSource ServiceTaxDataSource;
        
        protected DevExpress.Web.ASPxGridView.Export.ASPxGridViewExporter exporter;
        
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        
        /// <summary>
        /// Page_PreInit Function for Check The Page Accessibility
        /// </summary>
        protected void Page_PreInit(object sender, EventArgs e)
        {
           string currenturl =  Context.Request.Url.ToString();
           oDBEngine.Call_CheckPageaccessebility(currenturl);    	
           
            
        }
        
        /// <summary>
        /// Field initializers run before Page_PreInit, so this engine, built with an empty
        /// connection string, is ready for the access check.
        /// </summary>
        private DBEngine oDBEngine = new DBEngine(string.Empty);
        
        protected void Page_Load(object sender, EventArgs e) {

            // Stopping here skips the binding below, so no lookup reads the company or segment
            // session values when there is no user.
            if (Session["userid"] == null)
            {
                Page.ClientScript.RegisterStartupScript(GetType(), "SighOff", "<script>SignOff();</script>");
                return;
            }
            // Finds the internal id of an exchange row that belongs to the session's last company
            // and whose trimmed segment label matches the name of the user's last segment. Single
            // quotes in the session values are doubled before they are placed in the SQL text.
            DBEngine objengine = new DBEngine(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]);
            string SegmentId = "0";
            string[,] ExchangeId;
            ExchangeId = objengine.GetFieldValue("(select A.EXCH_INTERNALID AS exch_internalId ,isnull((TME.EXH_ShortName + '-' + A.EXCH_SEGMENTID),exch_membershipType) AS segment_name from (SELECT TMCE.* FROM TBL_MASTER_COMPANYEXCHANGE AS TMCE WHERE  TMCE.EXCH_COMPID='" + Session["LastCompany"].ToString().Replace("'", "''") + "' ) AS A LEFT OUTER JOIN   TBL_MASTER_EXCHANGE AS TME ON TME.EXH_CNTID=A.EXCH_EXCHID) as K",
                             "exch_internalId", " ltrim(rtrim(segment_name)) in(select ltrim(rtrim(seg_name)) from tbl_master_segment where seg_id='" + HttpContext.Current.Session["userlastsegment"].ToString().Replace("'", "''") + "')", 1);
            // The segment id starts as "0" and is replaced only when the first cell of the lookup
            // is not "n".
            if (ExchangeId[0, 0] != "n")
            {
                SegmentId = ExchangeId[0, 0];
            }
            // Product falls back to 'All' when no product matches, and exchange and currency fall
            // back to empty text. The dates are formatted with SQL Server style 106, and the rate
            // is cast to four decimal places.
            ServiceTaxDataSource.SelectCommand = "SELECT b.*,c.ddd FROM (SELECT a.*,MC.cmp_Name  FROM (SELECT ST.ClearingFee_CompanyID,ST.ClearingFee_ID,"
             + "Convert(varchar(12),ClearingFee_DateTo,106) as ClearingFee_DateTo,cast(ClearingFee_Rate as decimal(10,4))as ClearingFee_Rate,Convert(varchar(12),ClearingFee_DateFrom,106) as ClearingFee_DateFrom,"
             + "isnull((select Products_Name from Master_Products as prd where prd.Products_ID=ST.ClearingFee_ProductID),'All')as Product,"
             + "isnull((select Exchange_Name from Master_Exchange as exc where exc.Exchange_ID=ST.ClearingFee_ExchangeID),'')as Exchange,"
             + "isnull((select Currency_Name from Master_Currency as cur where cur.Currency_ID=ST.ClearingFee_ChargeCurrency),'')as currency, "
             + " case when st.ClearingFee_STApplicable='Y' then 'Yes' else 'No' end as STApplicable, "
             + "st.ClearingFee_SegmentID as ClearingFee_SegmentID,(select ChargeGroup_Name from Master_ChargeGroup as mcg where mcg.ChargeGroup_Code=ST.ClearingFee_GroupCode and mcg.ChargeGroup_Type='2')as r "
             + "FROM Config_ClearingFee AS ST) AS a LEFT OUTER JOIN tbl_master_company as MC ON a.ClearingFee_CompanyID=MC.cmp_internalid)as b "
             + "LEFT OUTER JOIN(SELECT TMCE.exch_internalID,convert(varchar,TME.exh_shortName)+'_' +convert(varchar,TMCE.exch_segmentId) as 'ddd'"
             + " FROM tbl_master_companyExchange AS TMCE LEFT OUTER JOIN  tbl_master_exchange AS TME ON TME.exh_cntId=TMCE.exch_exchId) AS C "
             + "ON b.ClearingFee_SegmentID=c.exch_internalID where  ClearingFee_SegmentID=@SegmentId";
            // Page_Load runs on every postback. The parameter is added only once, and later loads
            // update its value so no duplicate is created.
            if (ServiceTaxDataSource.SelectParameters["SegmentId"] == null)
                ServiceTaxDataSource.SelectParameters.Add("SegmentId", SegmentId);
            else
                ServiceTaxDataSource.SelectParameters["SegmentId"].DefaultValue = SegmentId;
            ServiceTaxGrid.DataBind();
            Page.ClientScript.RegisterStartupScript(GetType(), "heightL", "<script>height();</script>");
            
        }
        
        protected void cmbExport_SelectedIndexChanged(object sender, EventArgs e) {
            // int.Parse throws if the selected value is not a whole number. Values other than 1 to
            // 4 export nothing.
            int exporttype = int.Parse(cmbExport.SelectedItem.Value.ToString());
            switch (exporttype) {
                case 1:
                    exporter.WritePdfToResponse();
                    break;
                case 2:
                    exporter.WriteXlsToResponse();
                    break;
                case 3:
                    exporter.WriteRtfToResponse();
                    break;
                case 4:
                    exporter.WriteCsvToResponse();
                    break;
                default:
                    break;
            }
        }
        
        protected void ServiceTaxGrid_CustomCallback(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCustomCallbackEventArgs e) {
            // Clearing the sort before rebinding returns the rows to the order the query gives.
            ServiceTaxGrid.ClearSort();
            ServiceTaxGrid.DataBind();
        }
        
        protected void ServiceTaxGrid_CustomJSProperties(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewClientJSPropertiesEventArgs e) {
            // Every grid response carries cpEND with the value "2" to the client.
            e.Properties["cpEND"] = "2";
        }

        protected void ServiceTaxGrid_CommandButtonInitialize(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCommandButtonEventArgs e)
        {
            int x = e.VisibleIndex;
            // Rows with no end date read as DBNull, whose ToString is empty, so their buttons stay
            // enabled. Rows that have an end date get disabled buttons.
            string KeyValue = ServiceTaxGrid.GetRowValues(x, "ClearingFee_DateTo").ToString();

            if (KeyValue != "")
            {
                e.Enabled = false;
            }
        }
    }
}
