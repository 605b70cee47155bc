using System;
using System.Data;
using System.Data.SqlClient;
using Xunit;

/// <summary>The SQL Server stand-in, through Mono's SqlClient as the pages use it.</summary>
public class SqlServerTests
{
    const string Connection = "Data Source=127.0.0.1,14330;User ID=test;Password=test;Encrypt=false";

    static DataSet Fill(SqlCommand cmd)
    {
        var ds = new DataSet();
        using (var con = new SqlConnection(Connection)) { cmd.Connection = con; new SqlDataAdapter(cmd).Fill(ds); }
        return ds;
    }

    static object Scalar(string sql) { return Fill(new SqlCommand(sql)).Tables[0].Rows[0][0]; }

    [Fact]
    public void TranslatesTheTSqlThePagesSend()
    {
        Assert.Equal("x", Scalar("select isnull(null, 'x')"));
        Assert.Equal("NSE-FO", Scalar("select exh_shortName + '-' + 'FO' from tbl_master_exchange where exh_cntId = 1"));
        Assert.Equal(DBNull.Value, Scalar("select exch_exchId + '-' + exch_segmentId from tbl_master_companyExchange where exch_internalId = 3"));
        Assert.Equal("01 Apr 2026", Scalar("select convert(varchar(12), ClearingFee_DateFrom, 106) from Config_ClearingFee where ClearingFee_ID = 1"));
        Assert.Equal(2, Fill(new SqlCommand("select distinct top 2 cnt_branchid from tbl_master_contact order by cnt_branchid")).Tables[0].Rows.Count);
        Assert.Equal("CL0004", Scalar("select cnt_internalId from tbl_master_contact where cnt_internalId in (select top 1 cnt_internalId from [tbl_master_contact] order by cnt_internalId desc)"));
        Assert.IsType<DateTime>(Scalar("select getdate()"));
    }

    [Fact]
    public void ProcedureGivesOutputParameterAndRowCount()
    {
        using (var con = new SqlConnection(Connection))
        {
            con.Open();
            var cmd = new SqlCommand("Insert_CFSettingsMainInsert", con) { CommandType = CommandType.StoredProcedure };
            foreach (var name in new[] { "contactid", "CompanyID", "Mode", "PositionType", "CreateUser", "ClientType", "Decimals", "RoundPattern", "PriceBasis", "MTM" })
                cmd.Parameters.AddWithValue("@CFSettings_" + name, name == "ClientType" ? "Group" : "1");
            cmd.Parameters.AddWithValue("@CFSettings_Segment", 2);
            cmd.Parameters.AddWithValue("@CFSettings_DateFrom", new DateTime(2026, 12, 1));
            cmd.Parameters.AddWithValue("@ScripMain_PostCharges", "1");
            var id = cmd.Parameters.Add("@ResultId", SqlDbType.VarChar, 500);
            id.Direction = ParameterDirection.Output;
            Assert.Equal(1, cmd.ExecuteNonQuery());
            Assert.Equal("2026-12-01", Convert.ToDateTime(new SqlCommand("select ScripMain_DateFrom from Config_ScripMain where ScripMain_ID = " + id.Value, con).ExecuteScalar()).ToString("yyyy-MM-dd"));
            Assert.Equal(1, new SqlCommand("delete from Config_ScripMain where ScripMain_ID = " + id.Value, con).ExecuteNonQuery());
        }
    }

    [Fact]
    public void ProcedureGivesSeveralResultSets()
    {
        var cmd = new SqlCommand("Sp_Fetch_SlipsQBR_Data") { CommandType = CommandType.StoredProcedure };
        cmd.Parameters.AddWithValue("@sliptype", "Offline");
        cmd.Parameters.AddWithValue("@slipno", "S1001");
        cmd.Parameters.AddWithValue("@segment", "3");
        cmd.Parameters.AddWithValue("@Dpid", "12034500");
        Assert.Equal(2, Fill(cmd).Tables[0].Rows.Count);
        Assert.Equal(2, Fill(new SqlCommand("select 1 as a; select 2 as b")).Tables.Count);
    }

    [Fact]
    public void ErrorsReachTheCallerAsSqlException()
    {
        var e = Assert.Throws<SqlException>(() => Scalar("select a from nowhere"));
        Assert.Contains("nowhere", e.Message);
        var missing = new SqlCommand("Delete_CFSettings") { CommandType = CommandType.StoredProcedure };
        Assert.Throws<SqlException>(() => Fill(missing));
    }
}
