using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web;
using System.Web.SessionState;

/// <summary>
/// Fills the pickers' lists: runs the query "Table$Columns$Where$OrderBy$SearchTable" with the
/// typed text in place of RequestLetter, and answers one "id;name" line per row.
/// </summary>
public class ListHandler : IHttpHandler, IRequiresSessionState
{
    public bool IsReusable { get { return true; } }

    public void ProcessRequest(HttpContext context)
    {
        context.Response.ContentType = "text/plain";
        if (context.Session["userid"] == null)
            return;
        string[] query = context.Request["query"].Split('$');
        string sql = "select " + query[1] + " from " + query[0] + " where " + query[2].Replace("'RequestLetter%'", "@RequestLetter")
            + (query[3].Trim() == "" ? "" : " order by " + query[3]);
        DataTable dt = new DataTable();
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand(sql, con);
            cmd.Parameters.AddWithValue("@RequestLetter", context.Request["text"] + "%");
            new SqlDataAdapter(cmd).Fill(dt);
        }
        foreach (DataRow row in dt.Rows)
            context.Response.Write(row[1] + ";" + row[0] + "\n");
    }
}
