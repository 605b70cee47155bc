/*
 * Turns parallel name, type and value arrays into stored-procedure parameters and returns what the
 * procedure selects, as a DataSet or as its first table. The arrays are indexed together up to
 * names.Length, so types and values must be at least that long.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

/// <summary>
/// Runs a stored procedure with parameters given as parallel arrays: names without "@", types
/// "V" text, "I" integer, "D" date. Slots whose name is null are skipped.
/// </summary>
public static class SQLProcedures
{
    public static DataTable SelectProcedureArr(string procedure, string[] names, string[] types, string[] values)
    {
        DataSet ds = SelectProcedureArrDS(procedure, names, types, values);
        // A procedure that selects nothing yields an empty DataTable, not null.
        return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
    }

    public static DataSet SelectProcedureArrDS(string procedure, string[] names, string[] types, string[] values)
    {
        DataSet ds = new DataSet();
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand(procedure, con);
            cmd.CommandType = CommandType.StoredProcedure;
            // Zero removes the command time limit.
            cmd.CommandTimeout = 0;
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] == null)
                    continue;
                // Types other than "I" and "D" become VarChar; "I" and "D" values are parsed in
                // the current culture, so a malformed value throws before the procedure runs.
                SqlParameter p = cmd.Parameters.Add("@" + names[i], types[i] == "I" ? SqlDbType.Int : types[i] == "D" ? SqlDbType.DateTime : SqlDbType.VarChar);
                if (values[i] == null)
                    p.Value = DBNull.Value;
                else if (types[i] == "I")
                    p.Value = int.Parse(values[i]);
                else if (types[i] == "D")
                    p.Value = DateTime.Parse(values[i]);
                else
                    p.Value = values[i];
            }
            new SqlDataAdapter(cmd).Fill(ds);
        }
        return ds;
    }
}
