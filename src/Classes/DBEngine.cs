/*
 * Builds SQL text or parameterized commands and runs each over a new SqlConnection that lives only
 * for that call, returning results as DataTables or string grids. Fill is the shared read path: it
 * attaches the connection and lets SqlDataAdapter open and close it. GetFieldValue and
 * GetDataTable assemble their query from table, field, where and order-by fragments through
 * Select. The company, balance and page-rights queries pass their values as parameters.
 * Call_CheckPageaccessebility reads the user from the Session and can end the request with a
 * redirect.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web;

/// <summary>
/// Reads and writes the database for the pages. An empty connection string means the
/// appSettings DBConnectionDefault.
/// </summary>
public class DBEngine
{
    private readonly string connectionString;

    public DBEngine(string connectionString)
    {
        // IsNullOrEmpty treats a null argument like an empty one, so both fall back to the
        // configured default.
        this.connectionString = string.IsNullOrEmpty(connectionString) ? ConfigurationManager.AppSettings["DBConnectionDefault"] : connectionString;
    }

    private DataTable Fill(SqlCommand cmd)
    {
        DataTable dt = new DataTable();
        using (SqlConnection con = new SqlConnection(connectionString))
        {
            cmd.Connection = con;
            new SqlDataAdapter(cmd).Fill(dt);
        }
        return dt;
    }

    private static string Select(string table, string fields, string where, string orderBy)
    {
        // Empty or null where and orderBy drop their clause entirely: Select("t", "a, b", "x = 1",
        // null) gives "select a, b from t where x = 1".
        return "select " + fields + " from " + table + (string.IsNullOrEmpty(where) ? "" : " where " + where) + (string.IsNullOrEmpty(orderBy) ? "" : " order by " + orderBy);
    }

    public string[,] GetFieldValue(string table, string fields, string where, int count)
    {
        return GetFieldValue(table, fields, where, count, null);
    }

    /// <summary>The rows' first <paramref name="count"/> fields as text; "n" in [0,0] when no row matches.</summary>
    public string[,] GetFieldValue(string table, string fields, string where, int count, string orderBy)
    {
        DataTable dt = Fill(new SqlCommand(Select(table, fields, where, orderBy)));
        // On no match the array is 1 by count, with only [0,0] set to "n" and every other slot
        // null, so callers test [0,0] first.
        if (dt.Rows.Count == 0)
        {
            string[,] none = new string[1, count];
            none[0, 0] = "n";
            return none;
        }
        // Columns are copied by position up to count, so count must not exceed the selected
        // fields; DBNull fields become empty strings through ToString.
        string[,] values = new string[dt.Rows.Count, count];
        for (int i = 0; i < dt.Rows.Count; i++)
            for (int j = 0; j < count; j++)
                values[i, j] = dt.Rows[i][j].ToString();
        return values;
    }

    public DataTable GetDataTable(string table, string fields, string where)
    {
        return Fill(new SqlCommand(Select(table, fields, where, null)));
    }

    public int SetFieldValue(string table, string setList, string where)
    {
        using (SqlConnection con = new SqlConnection(connectionString))
        {
            con.Open();
            // Returns ExecuteNonQuery's affected-row count; the where text is appended
            // unconditionally, so callers must pass a condition.
            return new SqlCommand("update " + table + " set " + setList + " where " + where, con).ExecuteNonQuery();
        }
    }

    public DateTime GetDate()
    {
        // The time comes from the database server's clock through getdate(), not from the web
        // server's.
        return Convert.ToDateTime(Fill(new SqlCommand("select getdate()")).Rows[0][0]);
    }

    /// <summary>The company and its exchange segment: the exchange short name is column 4, the segment column 5.</summary>
    public DataTable GetCompanyDetail(string company, string segment)
    {
        // The exchange join is a left join, so a segment without a tbl_master_exchange row still
        // comes back, with exch_membershipType in the short-name column through isnull.
        SqlCommand cmd = new SqlCommand("select c.cmp_internalid, c.cmp_Name, e.exch_internalId, e.exch_TMCode, isnull(x.exh_shortName, e.exch_membershipType) as exh_shortName, e.exch_segmentId"
            + " from tbl_master_company c join tbl_master_companyExchange e on e.exch_compId = c.cmp_internalid left join tbl_master_exchange x on x.exh_cntId = e.exch_exchId"
            + " where c.cmp_internalid = @company and e.exch_internalId = @segment");
        cmd.Parameters.AddWithValue("@company", company);
        cmd.Parameters.AddWithValue("@segment", segment);
        return Fill(cmd);
    }

    /// <summary>One row: the ledger balance (debit less credit) of the sub-account up to the date.</summary>
    public DataTable OpeningBalance(string subAccount, string mainAccount, DateTime forDate, string company, string segment)
    {
        // With no matching entries the sums are null and isnull returns 0, so exactly one row
        // always comes back; comparing as dates counts every entry on forDate whatever its time.
        SqlCommand cmd = new SqlCommand("select isnull(sum(AccountsLedger_AmountDr) - sum(AccountsLedger_AmountCr), 0) as Balance from Trans_AccountsLedger"
            + " where AccountsLedger_SubAccountID = @subAccount and AccountsLedger_CompanyID = @company and AccountsLedger_SegmentID = @segment"
            + " and convert(date, AccountsLedger_TransactionDate) <= convert(date, @forDate) and (@mainAccount is null or AccountsLedger_MainAccountID = @mainAccount)");
        cmd.Parameters.AddWithValue("@subAccount", subAccount);
        // Null is sent as DBNull, which makes "@mainAccount is null" true and removes the
        // main-account filter.
        cmd.Parameters.AddWithValue("@mainAccount", (object)mainAccount ?? DBNull.Value);
        cmd.Parameters.AddWithValue("@forDate", forDate);
        cmd.Parameters.AddWithValue("@company", company);
        cmd.Parameters.AddWithValue("@segment", segment);
        return Fill(cmd);
    }

    /// <summary>Sends a signed-in user without the right to the page back to the sign-in page.</summary>
    public void Call_CheckPageaccessebility(string url)
    {
        HttpContext context = HttpContext.Current;
        object user = context.Session["userid"];
        if (user == null)
            return;
        string page = Path.GetFileName(new Uri(url).AbsolutePath);
        // lower() on both sides makes the page match regardless of case.
        SqlCommand cmd = new SqlCommand("select count(*) from tbl_trans_UserPageRights where upr_userId = @user and lower(upr_page) = lower(@page)");
        cmd.Parameters.AddWithValue("@user", user.ToString());
        cmd.Parameters.AddWithValue("@page", page);
        // Redirect with true ends the response at once; the encoded page name is what Login shows
        // from its denied query value.
        if (Convert.ToInt32(Fill(cmd).Rows[0][0]) == 0)
            context.Response.Redirect("~/Login.aspx?denied=" + HttpUtility.UrlEncode(page), true);
    }
}
