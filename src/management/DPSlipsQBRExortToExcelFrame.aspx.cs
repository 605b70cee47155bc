/*
 * Exports one set of DP instruction slips to Excel or PDF. Page_Load copies the query-string
 * filters into ViewState and then calls export. export reads those ViewState entries back through
 * Fetch_DataSet_For_Export, which runs a stored procedure. It then keeps 15 columns of the first
 * result table, renames them for display, and builds a header table with the company name and
 * segment and a one-line footer. ExcelFile receives all three tables and produces the output
 * chosen by the ExportTo value.
 */
using System;
using System.Data;
using BusinessLogicLayer;
using System.Configuration;

public partial class management_DPSlipsQBRExortToExcelFrame : System.Web.UI.Page
{
    ExcelFile objExcel = new ExcelFile();
    Converter oconverter = new Converter();
    DBEngine oDBEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
    /// <summary>
    /// The connection is never opened here; SqlDataAdapter.Fill opens a closed connection itself
    /// and closes it again afterwards.
    /// </summary>
    System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(System.Configuration.ConfigurationSettings.AppSettings["DBConnectionDefault"]);
    protected void Page_Load(object sender, EventArgs e)
    {
        // Convert.ToString passes a missing query value through as null, so every key must be
        // present: the ToString calls on these entries in export and Fetch_DataSet_For_Export
        // throw on null.
        ViewState["dp"] = Convert.ToString(Request.QueryString["dp"]);
        ViewState["slipno"] = Convert.ToString(Request.QueryString["slipno"]);
        ViewState["segment"] = Convert.ToString(Request.QueryString["segment"]);
        ViewState["ExportTo"] = Convert.ToString(Request.QueryString["ExportTo"]);
        ViewState["sliptype"] = Convert.ToString(Request.QueryString["sliptype"]);

        export();
    }
    private void export()
    {
        DataTable gridTable;
        DataView dview;
        DataSet ds = new DataSet();
        string FileName = null;
        ds = Fetch_DataSet_For_Export();
        dview = ds.Tables[0].DefaultView;
        // ToTable with distinct set to false keeps every row, duplicates included, and orders the
        // columns as listed. Any listed name missing from the first result table makes it throw.
        gridTable = dview.ToTable(false, "SrlNo","NsdlOffline_SlipNumber","ClientId","NsdlOffline_ISIN","ISIN_Name","NsdlOffline_Quantity","amount", "CounterID", "FromSettlement", "FromMarketType", "ToSettlement", "MarketType", "ExecutionDate", "TransactionType", "TransactionDate");

        // The renames go by position, so they depend on the column order given to ToTable just
        // above; changing that list means changing these indexes too.
        gridTable.Columns[0].ColumnName = "SrlNo";
        gridTable.Columns[1].ColumnName = "SlipNo.";
        gridTable.Columns[2].ColumnName = "Client Name[ID].";
        gridTable.Columns[3].ColumnName = "ISIN.";
        gridTable.Columns[4].ColumnName = "ISIN Name";
        gridTable.Columns[5].ColumnName = "QTY";
        gridTable.Columns[6].ColumnName = "Amount";
        gridTable.Columns[7].ColumnName = "Counter-Account";
        gridTable.Columns[8].ColumnName = "Fromsettlment";
        gridTable.Columns[9].ColumnName = "FromMarketType";
        gridTable.Columns[10].ColumnName = "Tosettlement";
        gridTable.Columns[11].ColumnName = "Market Type";
        gridTable.Columns[12].ColumnName = "Exec.Date";
        gridTable.Columns[13].ColumnName = "Trans.Type";
        gridTable.Columns[14].ColumnName = "Trans.Date";

        // Session LastCompany must be set and must match a company row, or the lookup or
        // dt.Rows[0] below throws. Single quotes are doubled so the value stays one SQL string
        // literal.
        DataTable dt = this.oDBEngine.GetDataTable("tbl_master_company", "cmp_Name", " cmp_internalId='" + Session["LastCompany"].ToString().Replace("'", "''") + "'");
        DataTable HeaderTable = new DataTable();
        HeaderTable.Columns.Add(new DataColumn("Header", typeof(System.String)));
        DataRow HR1 = HeaderTable.NewRow();
        // The first header line is the company name followed by the session segment id in
        // brackets, for example a segment id of 5 gives "Name[5]".
        HR1[0] = dt.Rows[0][0].ToString() + "[" + System.Web.HttpContext.Current.Session["usersegid"] + "]";
        HeaderTable.Rows.Add(HR1);
        DataRow HR2 = HeaderTable.NewRow();
        HR2[0] = "DP Instruction Slip Entry Detail";
        // DateTime.Now.Ticks is appended so each export gets its own file name.
        FileName = "InstructionSlipReport_" + System.Convert.ToString(DateTime.Now.Ticks);
        HeaderTable.Rows.Add(HR2);

        DataTable FooterTable1 = new DataTable();
        FooterTable1.Columns.Add(new DataColumn("Footer", typeof(System.String)));

        DataRow row1 = FooterTable1.NewRow();
        row1[0] = "* * *  End Of Report * * *   ";

        FooterTable1.Rows.Add(row1);

        // Only "E" and "P" produce output; any other ExportTo value builds the tables but exports
        // nothing.
        if (this.ViewState["ExportTo"].ToString() == "E")
        {
            this.objExcel.ExportToExcelforExcel(gridTable, FileName, "INSTRUCTION SLIP", HeaderTable, FooterTable1);
            gridTable.Dispose();
        }
        if (this.ViewState["ExportTo"].ToString() == "P")
        {
            this.objExcel.ExportToPDF(gridTable, FileName, "INSTRUCTION SLIP", HeaderTable, FooterTable1);
            gridTable.Dispose();
        }
    }
    /// <summary>
    /// Fill loads every result set the procedure returns, but export reads only Tables[0].
    /// </summary>
    DataSet Fetch_DataSet_For_Export()
    {
        DataSet ds = new DataSet();
        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("Sp_Fetch_SlipsQBR_Data", con))
        {
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@sliptype", ViewState["sliptype"].ToString());
            cmd.Parameters.AddWithValue("@slipno", ViewState["slipno"].ToString());
            cmd.Parameters.AddWithValue("@segment", ViewState["segment"].ToString());
            cmd.Parameters.AddWithValue("@Dpid", ViewState["dp"].ToString());
           
            using (System.Data.SqlClient.SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter(cmd))
            {
                ds.Clear();
                da.Fill(ds);
            }
        }
        return ds;
    }
}
