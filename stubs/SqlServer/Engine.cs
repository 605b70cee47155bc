// SQL Server stand-in (see Tds.cs): runs the T-SQL it is sent on SQLite, translating what SQLite
// spells differently, and interprets the stored procedures of db/procedures.sql.
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Data.Sqlite;

class ResultSet
{
    public List<string> Columns = new List<string>();
    public char[] Types;
    public List<object[]> Rows = new List<object[]>();
}

class Token
{
    public char Kind; // S string, N number, W word, P punctuation
    public string Text;
    public Token(char kind, string text) { Kind = kind; Text = text; }
    public bool Is(string word) { return Kind == 'W' && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
    public bool IsP(string p) { return Kind == 'P' && Text == p; }
    public override string ToString() { return Kind == 'S' ? "'" + Text.Replace("'", "''") + "'" : Text; }
}

class Stmt
{
    public string Kind; // BLOCK, IF, WHILE, TRY, SQL
    public List<Token> Tokens;
    public List<Stmt> Body, Else;
}

class SqlError : Exception { public SqlError(string m) : base(m) { } }

class Context
{
    public Dictionary<string, object> Vars;
    public List<object> Results;
    public int ReturnStatus;
    public bool Returned;
    public List<string> TempTables = new List<string>();
}

class Engine
{
    readonly SqliteConnection db;
    readonly Dictionary<string, (List<(string name, string type, List<Token> def, bool output)> prms, List<Stmt> body)> procs =
        new Dictionary<string, (List<(string, string, List<Token>, bool)>, List<Stmt>)>(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<long, XmlDocument> xmlDocs = new Dictionary<long, XmlDocument>();
    long nextHandle = 1;

    public Engine(string dataFile, string dbFolder)
    {
        bool fresh = !File.Exists(dataFile);
        db = new SqliteConnection("Data Source=" + dataFile);
        db.Open();
        RegisterFunctions();
        var files = fresh ? new[] { "schema.sql", "seed.sql", "procedures.sql" } : new[] { "procedures.sql" };
        foreach (var f in files)
        {
            foreach (var batch in Regex.Split(File.ReadAllText(Path.Combine(dbFolder, f)), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                string error = RunBatch(batch, new Dictionary<string, object>(), new List<object>());
                if (error != null) throw new Exception(f + ": " + error + "\n" + batch);
            }
            if (f == "schema.sql") ConvertOnWrite();
        }
    }

    // A value written to a typed column is converted to the column's type, as SQL Server does.
    void ConvertOnWrite()
    {
        foreach (var table in Query("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%'", null).Rows)
            foreach (var c in Query("PRAGMA table_info(" + table[0] + ")", null).Rows)
                if (!IsStringType((string)c[2]) && Convert.ToInt64(c[5]) == 0)
                    foreach (var on in new[] { "INSERT", "UPDATE OF " + c[1] })
                        Exec($"CREATE TRIGGER {table[0]}_{c[1]}_{on[0]} AFTER {on} ON {table[0]} BEGIN UPDATE {table[0]} SET {c[1]} = tsql_convert('{c[2]}', {c[1]}) WHERE rowid = NEW.rowid; END", null);
    }

    // ---- values ----

    public static bool TryDate(object v, out DateTime d)
    {
        if (v is DateTime dt) { d = dt; return true; }
        d = default;
        var s = v as string;
        return s != null && Regex.IsMatch(s, @"^\d{4}-\d\d-\d\d|^\d{1,2}[/ -]") && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
    }

    public static string Text(object v)
    {
        if (v is DateTime d) return d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        if (v is double f) return f.ToString("0.##########", CultureInfo.InvariantCulture);
        return Convert.ToString(v, CultureInfo.InvariantCulture);
    }

    static object ToDb(object v)
    {
        if (v == null || v is DBNull) return DBNull.Value;
        if (v is DateTime) return Text(v);
        if (v is int || v is short || v is byte) return Convert.ToInt64(v);
        if (v is decimal || v is float) return Convert.ToDouble(v);
        return v;
    }

    static object FromDb(object v) { return v is DBNull ? null : v; }

    static object TsqlConvert(string type, object v, object style)
    {
        if (v == null || v is DBNull) return null;
        type = type.ToLowerInvariant();
        DateTime d;
        if (type.Contains("char") || type.Contains("text"))
        {
            if (style != null && !(style is DBNull) && TryDate(v, out d))
            {
                string fmt;
                // Only styles 101, 103, 105, 106 and 112 are known here, and any other style gives
                // yyyy-MM-dd HH:mm:ss. In SQL Server each style has its own format, for example
                // 104 gives dd.mm.yyyy.
                switch (Convert.ToInt32(style))
                {
                    case 106: fmt = "dd MMM yyyy"; break;
                    case 103: fmt = "dd/MM/yyyy"; break;
                    case 101: fmt = "MM/dd/yyyy"; break;
                    case 105: fmt = "dd-MM-yyyy"; break;
                    case 112: fmt = "yyyyMMdd"; break;
                    default: fmt = "yyyy-MM-dd HH:mm:ss"; break;
                }
                return d.ToString(fmt, CultureInfo.InvariantCulture);
            }
            return Text(v);
        }
        if (type.Contains("date"))
        {
            if (TryDate(v, out d)) return type == "date" ? d.ToString("yyyy-MM-dd") : Text(d);
            if (v is string s && s.Trim().Length > 0) throw new SqlError("Conversion failed when converting date and/or time from character string.");
            // An empty or blank string becomes null here, whereas SQL Server turns an empty string
            // converted to datetime into 1900-01-01.
            return null;
        }
        bool isInt = type.Contains("int") || type == "bit";
        if (isInt || type.Contains("dec") || type.Contains("num") || type.Contains("money") || type.Contains("float") || type.Contains("real"))
        {
            decimal x;
            if (!(v is string s)) x = Convert.ToDecimal(v, CultureInfo.InvariantCulture);
            else if (!decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && !(isInt && s.Trim().Length == 0))
                throw new SqlError(isInt ? "Conversion failed when converting the varchar value '" + s + "' to data type int." : "Error converting data type varchar to numeric.");
            // A string such as '1.5' converted to int is truncated to 1 here, whereas SQL Server
            // fails the conversion.
            if (isInt) return (long)Math.Truncate(x);
            var m = Regex.Match(type, @",\s*(\d+)");
            return (double)(m.Success ? Math.Round(x, int.Parse(m.Groups[1].Value), MidpointRounding.AwayFromZero) : x);
        }
        return v;
    }

    static DateTime Date(object v) { TryDate(v, out var d); return d; }

    void RegisterFunctions()
    {
        db.CreateFunction("getdate", () => Text(DateTime.Now), false);
        db.CreateFunction("tsql_convert", (string t, object v) => TsqlConvert(t, v, null));
        db.CreateFunction("tsql_convert", (string t, object v, object s) => TsqlConvert(t, v, s));
        db.CreateFunction("year", (object v) => (long)Date(v).Year);
        db.CreateFunction("month", (object v) => (long)Date(v).Month);
        db.CreateFunction("charindex", (string sub, string s) => s == null || sub == null ? 0L : (long)s.IndexOf(sub, StringComparison.OrdinalIgnoreCase) + 1);
    }

    // ---- tokens ----

    public static List<Token> Tokenize(string s)
    {
        var list = new List<Token>();
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < s.Length && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? s.Length : e + 2; continue; }
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\''))
            {
                if (c != '\'') i++;
                var sb = new System.Text.StringBuilder();
                i++;
                while (i < s.Length)
                {
                    if (s[i] == '\'') { if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                list.Add(new Token('S', sb.ToString()));
                continue;
            }
            if (c == '[' || c == '"')
            {
                int e = s.IndexOf(c == '[' ? ']' : '"', i + 1);
                list.Add(new Token('W', "\"" + s.Substring(i + 1, e - i - 1) + "\""));
                i = e + 1;
                continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
            {
                int st = i;
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                list.Add(new Token('N', s.Substring(st, i - st)));
                continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
            {
                int st = i;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                string w = s.Substring(st, i - st);
                if (w.StartsWith("#")) w = "tmp_" + w.TrimStart('#');
                if (w.StartsWith("@")) w = w.ToLowerInvariant();
                list.Add(new Token('W', w));
                continue;
            }
            string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
            if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "||") { list.Add(new Token('P', two)); i += 2; continue; }
            list.Add(new Token('P', c.ToString()));
            i++;
        }
        return list;
    }

    static string Join(IEnumerable<Token> t) { return string.Join(" ", t); }

    static int Close(List<Token> t, int open)
    {
        int depth = 0;
        for (int i = open; i < t.Count; i++)
        {
            if (t[i].IsP("(")) depth++;
            else if (t[i].IsP(")") && --depth == 0) return i;
        }
        throw new SqlError("Incorrect syntax: missing ')'.");
    }

    static int Open(List<Token> t, int close)
    {
        int depth = 0;
        for (int i = close; i >= 0; i--)
        {
            if (t[i].IsP(")")) depth++;
            else if (t[i].IsP("(") && --depth == 0) return i;
        }
        throw new SqlError("Incorrect syntax: missing '('.");
    }

    // ---- translation from T-SQL to SQLite ----

    static readonly string[] StringFunctions = { "ltrim", "rtrim", "upper", "lower", "substring", "replace", "left", "right", "char", "tsql_convert_s" };

    public static string Translate(List<Token> src)
    {
        var t = new List<Token>(src);
        for (int i = t.Count - 1; i >= 0; i--)
        {
            bool call = i + 1 < t.Count && t[i + 1].IsP("(");
            if (t[i].Is("dbo") && i + 1 < t.Count && t[i + 1].IsP(".")) { t.RemoveRange(i, 2); continue; }
            // SQLite's changes() counts only rows changed by INSERT, UPDATE or DELETE, so after a
            // SELECT this does not give the selected row count as SQL Server's @@ROWCOUNT does.
            if (t[i].Is("@@rowcount")) { t[i] = new Token('W', "changes()"); continue; }
            if (t[i].Is("@@identity")) { t[i] = new Token('W', "last_insert_rowid()"); continue; }
            if (!call) continue;
            if (t[i].Is("isnull")) t[i] = new Token('W', "ifnull");
            else if (t[i].Is("scope_identity")) t[i] = new Token('W', "last_insert_rowid");
            else if (t[i].Is("convert"))
            {
                int comma = i + 2;
                while (!t[comma].IsP(",")) comma = t[comma].IsP("(") ? Close(t, comma) + 1 : comma + 1;
                string type = Join(t.GetRange(i + 2, comma - i - 2));
                t.RemoveRange(i, comma - i);
                t.InsertRange(i, new[] { new Token('W', IsStringType(type) ? "tsql_convert_s" : "tsql_convert"), new Token('P', "("), new Token('S', type) });
            }
            else if (t[i].Is("cast"))
            {
                int close = Close(t, i + 1), asAt = close;
                while (!t[asAt].Is("as")) asAt--;
                string type = Join(t.GetRange(asAt + 1, close - asAt - 1));
                t.RemoveRange(asAt, close - asAt);
                t.RemoveAt(i);
                t.InsertRange(i, new[] { new Token('W', IsStringType(type) ? "tsql_convert_s" : "tsql_convert"), new Token('P', "("), new Token('S', type), new Token('P', ",") });
                t.RemoveAt(i + 4);
            }
        }
        Top(t);
        Concat(t);
        foreach (var tok in t) if (tok.Text == "tsql_convert_s") tok.Text = "tsql_convert";
        return Join(t);
    }

    static bool IsStringType(string type) { type = type.ToLowerInvariant(); return type.Contains("char") || type.Contains("text"); }

    // SELECT TOP n ... becomes SELECT ... LIMIT n at the end of that query.
    static void Top(List<Token> t)
    {
        for (int i = 0; i < t.Count; i++)
        {
            if (!t[i].Is("top") || i == 0 || !(t[i - 1].Is("select") || t[i - 1].Is("distinct"))) continue;
            string n;
            int len;
            if (t[i + 1].IsP("(")) { n = Join(t.GetRange(i + 2, Close(t, i + 1) - i - 2)); len = Close(t, i + 1) - i + 1; }
            else { n = t[i + 1].Text; len = 2; }
            t.RemoveRange(i, len);
            int depth = 0, end = i;
            for (; end < t.Count; end++)
            {
                if (t[end].IsP("(")) depth++;
                else if (t[end].IsP(")")) { if (depth == 0) break; depth--; }
                else if (depth == 0 && (t[end].IsP(";") || t[end].Is("union"))) break;
            }
            t.InsertRange(end, new[] { new Token('W', "LIMIT"), new Token('N', n) });
        }
    }

    // A chain a + b + c becomes a || b || c when one of its operands is text.
    static void Concat(List<Token> t)
    {
        var plus = new List<(int at, int left, int right, bool text)>();
        for (int i = 1; i < t.Count - 1; i++)
        {
            if (!t[i].IsP("+")) continue;
            int left = i - 1;
            if (t[left].IsP(")")) { left = Open(t, left); if (left > 0 && t[left - 1].Kind == 'W') left--; }
            else if (!(t[left].Kind == 'S' || t[left].Kind == 'N' || t[left].Kind == 'W')) continue;
            while (left > 1 && t[left - 1].IsP(".")) left -= 2;
            int right = i + 1;
            while (right + 2 < t.Count && t[right + 1].IsP(".")) right += 2;
            if (t[right].Kind == 'W' && right + 1 < t.Count && t[right + 1].IsP("(")) right = Close(t, right + 1);
            else if (t[right].IsP("(")) right = Close(t, right);
            plus.Add((i, left, right, IsText(t, left, i - 1) || IsText(t, i + 1, right)));
        }
        for (int k = 0; k < plus.Count; k++)
        {
            int a = k;
            bool text = plus[k].text;
            while (k + 1 < plus.Count && plus[k + 1].left == plus[k].at + 1) { k++; text |= plus[k].text; }
            if (text) for (int j = a; j <= k; j++) t[plus[j].at] = new Token('P', "||");
        }
    }

    static bool IsText(List<Token> t, int from, int to)
    {
        if (t[from].Kind == 'S') return true;
        if (t[from].Kind != 'W' || from == to || !t[from + 1].IsP("(")) return false;
        string f = t[from].Text.ToLowerInvariant();
        if (StringFunctions.Contains(f)) return true;
        return f == "ifnull" && t.GetRange(from, to - from + 1).Any(x => x.Kind == 'S');
    }

    // ---- statements ----

    static List<Stmt> Parse(List<Token> t, ref int i, bool untilEnd)
    {
        var list = new List<Stmt>();
        while (i < t.Count)
        {
            if (t[i].IsP(";")) { i++; continue; }
            if (t[i].Is("end"))
            {
                if (untilEnd) { i++; if (i < t.Count && (t[i].Is("try") || t[i].Is("catch"))) i++; return list; }
                throw new SqlError("Incorrect syntax near 'END'.");
            }
            list.Add(ParseOne(t, ref i));
        }
        return list;
    }

    static Stmt ParseOne(List<Token> t, ref int i)
    {
        if (t[i].Is("begin") && i + 1 < t.Count && t[i + 1].Is("try"))
        {
            i += 2;
            var body = Parse(t, ref i, true);
            if (!(t[i].Is("begin") && t[i + 1].Is("catch"))) throw new SqlError("Incorrect syntax: BEGIN CATCH expected.");
            i += 2;
            return new Stmt { Kind = "TRY", Body = body, Else = Parse(t, ref i, true) };
        }
        // BEGIN TRAN and BEGIN TRANSACTION become plain statements that Simple ignores, along with
        // COMMIT, ROLLBACK and PRINT. Unlike SQL Server, a ROLLBACK undoes nothing and PRINT sends
        // no message.
        if (t[i].Is("begin") && !(i + 1 < t.Count && (t[i + 1].Is("tran") || t[i + 1].Is("transaction"))))
        {
            i++;
            return new Stmt { Kind = "BLOCK", Body = Parse(t, ref i, true) };
        }
        if (t[i].Is("if") || t[i].Is("while"))
        {
            string kind = t[i].Text.ToUpperInvariant();
            int start = ++i, depth = 0;
            while (!(depth == 0 && t[i].Is("begin")))
            {
                if (t[i].IsP("(")) depth++;
                if (t[i].IsP(")")) depth--;
                i++;
            }
            var s = new Stmt { Kind = kind, Tokens = t.GetRange(start, i - start), Body = new List<Stmt> { ParseOne(t, ref i) } };
            while (i < t.Count && t[i].IsP(";")) i++;
            if (kind == "IF" && i < t.Count && t[i].Is("else")) { i++; s.Else = new List<Stmt> { ParseOne(t, ref i) }; }
            return s;
        }
        int from = i, parens = 0, cases = 0;
        for (; i < t.Count; i++)
        {
            if (t[i].IsP("(")) parens++;
            else if (t[i].IsP(")")) parens--;
            else if (t[i].Is("case")) cases++;
            else if (t[i].Is("end") && cases > 0) cases--;
            else if (parens == 0 && cases == 0 && (t[i].IsP(";") || t[i].Is("end") || t[i].Is("else"))) break;
        }
        return new Stmt { Kind = "SQL", Tokens = t.GetRange(from, i - from) };
    }

    // ---- running ----

    public string RunBatch(string sql, Dictionary<string, object> vars, List<object> results)
    {
        lock (this)
        {
            var ctx = new Context { Vars = vars, Results = results };
            try
            {
                var t = Tokenize(sql);
                if (t.Count > 1 && t[0].Is("create") && (t[1].Is("procedure") || t[1].Is("proc"))) { DefineProcedure(t); return null; }
                int i = 0;
                Run(Parse(t, ref i, false), ctx);
                return null;
            }
            catch (Exception e) when (IsSqlError(e))
            {
                return Message(e);
            }
            finally { DropTemps(ctx); }
        }
    }

    // The errors a statement can meet, which reach the caller as SQL Server errors.
    static bool IsSqlError(Exception e)
    {
        return e is SqlError || e is SqliteException || e is FormatException || e is IOException || e is XmlException || e is InvalidCastException;
    }

    static string Message(Exception e)
    {
        return e is SqliteException ? Regex.Replace(e.Message, @"^SQLite Error \d+: '(.*)'\.$", "$1", RegexOptions.Singleline) : e.Message;
    }

    void DropTemps(Context ctx)
    {
        // Temporary tables are dropped when each batch or procedure call ends. SQL Server keeps a
        // temporary table created in a batch until the session ends.
        foreach (var name in ctx.TempTables) Exec("DROP TABLE IF EXISTS " + name, null);
    }

    void DefineProcedure(List<Token> t)
    {
        int i = 2;
        string name = t[i].Text.Trim('"');
        if (name.Equals("dbo", StringComparison.OrdinalIgnoreCase)) { i += 2; name = t[i].Text.Trim('"'); }
        i++;
        var prms = new List<(string, string, List<Token>, bool)>();
        while (!t[i].Is("as"))
        {
            if (t[i].Kind == 'W' && t[i].Text.StartsWith("@"))
            {
                string p = t[i].Text;
                List<Token> def = null;
                bool output = false;
                string type = Join(t.GetRange(++i, t[i + 1].IsP("(") ? Close(t, i + 1) - i + 1 : 1));
                while (!(t[i].IsP(",") || t[i].Is("as")))
                {
                    if (t[i].IsP("(")) i = Close(t, i);
                    else if (t[i].IsP("=")) def = new List<Token> { t[++i] };
                    else if (t[i].Is("output") || t[i].Is("out")) output = true;
                    i++;
                }
                prms.Add((p, type, def, output));
            }
            else i++;
        }
        i++;
        procs[name] = (prms, Parse(t, ref i, false));
    }

    public string RunProcedure(string name, Dictionary<string, object> args, List<object> results, Dictionary<string, object> outputs, out int returnStatus)
    {
        returnStatus = 0;
        name = name.Trim('[', ']');
        if (name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) name = name.Substring(4).Trim('[', ']');
        lock (this)
        {
            if (!procs.TryGetValue(name, out var proc)) return "Could not find stored procedure '" + name + "'.";
            var ctx = new Context { Vars = new Dictionary<string, object>(), Results = results };
            try
            {
                foreach (var (p, type, def, _) in proc.prms)
                {
                    if (args.TryGetValue(p, out var v)) ctx.Vars[p] = TsqlConvert(type, v, null);
                    else if (def != null) ctx.Vars[p] = def[0].Is("null") ? null : def[0].Kind == 'N' ? (object)double.Parse(def[0].Text, CultureInfo.InvariantCulture) : def[0].Text;
                    else return "Procedure or function '" + name + "' expects parameter '" + p + "', which was not supplied.";
                }
                Run(proc.body, ctx);
                foreach (var (p, _, _, output) in proc.prms) if (output) outputs[p] = ctx.Vars[p];
                returnStatus = ctx.ReturnStatus;
                return null;
            }
            catch (Exception e) when (IsSqlError(e))
            {
                return Message(e);
            }
            finally { DropTemps(ctx); }
        }
    }

    void Run(List<Stmt> list, Context ctx)
    {
        foreach (var s in list)
        {
            if (ctx.Returned) return;
            switch (s.Kind)
            {
                case "BLOCK": Run(s.Body, ctx); break;
                case "IF":
                    if (Truth(s.Tokens, ctx)) Run(s.Body, ctx);
                    else if (s.Else != null) Run(s.Else, ctx);
                    break;
                case "WHILE":
                    // The loop stops after 100000 passes even while its condition still holds; SQL
                    // Server has no such limit.
                    for (int n = 0; n < 100000 && !ctx.Returned && Truth(s.Tokens, ctx); n++) Run(s.Body, ctx);
                    break;
                case "TRY":
                    try { Run(s.Body, ctx); }
                    catch (Exception e) when (IsSqlError(e))
                    {
                        ctx.Vars["@error_message"] = Message(e);
                        Run(s.Else, ctx);
                    }
                    break;
                default: Simple(s.Tokens, ctx); break;
            }
        }
    }

    bool Truth(List<Token> cond, Context ctx)
    {
        var t = new List<Token> { new Token('W', "CASE"), new Token('W', "WHEN") };
        t.AddRange(cond);
        t.AddRange(Tokenize("THEN 1 ELSE 0 END"));
        return Convert.ToInt64(Eval(t, ctx)) == 1;
    }

    object Eval(List<Token> expr, Context ctx)
    {
        var t = new List<Token> { new Token('W', "SELECT") };
        t.AddRange(expr);
        var rs = Query(Translate(t), ctx.Vars);
        return rs.Rows.Count > 0 ? rs.Rows[0][0] : null;
    }

    void Simple(List<Token> t, Context ctx)
    {
        if (t.Count == 0) return;
        for (int i = 0; i + 2 < t.Count; i++)
            if (t[i].Is("error_message") && t[i + 1].IsP("(") && t[i + 2].IsP(")")) { t = new List<Token>(t); t[i] = new Token('W', "@error_message"); t.RemoveRange(i + 1, 2); }
        var first = t[0];
        if (first.Is("declare"))
        {
            int i = 1;
            while (i < t.Count)
            {
                string name = t[i++].Text;
                int depth = 0, start = i;
                while (i < t.Count && !(depth == 0 && t[i].IsP(",")))
                {
                    if (t[i].IsP("(")) depth++;
                    if (t[i].IsP(")")) depth--;
                    i++;
                }
                int eq = t.FindIndex(start, i - start, x => x.IsP("="));
                ctx.Vars[name] = eq < 0 ? null : Eval(t.GetRange(eq + 1, i - eq - 1), ctx);
                i++;
            }
        }
        else if (first.Is("set"))
        {
            if (t.Count > 2 && t[1].Text.StartsWith("@") && t[2].IsP("=")) ctx.Vars[t[1].Text] = Eval(t.GetRange(3, t.Count - 3), ctx);
        }
        else if (first.Is("select") && t.Count > 2 && t[1].Text.StartsWith("@") && t[2].IsP("="))
        {
            var names = new List<string>();
            var q = new List<Token> { first };
            int depth = 0;
            for (int i = 1; i < t.Count; i++)
            {
                if (t[i].IsP("(")) depth++;
                if (t[i].IsP(")")) depth--;
                if ((i == 1 || (depth == 0 && t[i - 1].IsP(","))) && t[i].Text.StartsWith("@") && i + 1 < t.Count && t[i + 1].IsP("=")) { names.Add(t[i].Text); i++; continue; }
                q.Add(t[i]);
            }
            var rs = Query(Translate(q), ctx.Vars);
            if (rs.Rows.Count > 0)
                for (int k = 0; k < names.Count; k++) ctx.Vars[names[k]] = rs.Rows[rs.Rows.Count - 1][k];
        }
        else if (first.Is("exec") || first.Is("execute")) Execute(t, ctx);
        else if (first.Is("bulk")) BulkInsert(t, ctx);
        else if (first.Is("return"))
        {
            if (t.Count > 1) ctx.ReturnStatus = Convert.ToInt32(Eval(t.GetRange(1, t.Count - 1), ctx));
            ctx.Returned = true;
        }
        else if (first.Is("print") || first.Is("commit") || first.Is("rollback") || first.Is("begin") || first.Is("go")) { }
        else if (first.Is("create") && t[1].Is("table"))
        {
            string name = t[2].Text;
            if (name.StartsWith("tmp_")) { ctx.TempTables.Add(name); Exec("DROP TABLE IF EXISTS " + name, null); }
            Exec(Regex.Replace(Regex.Replace(Translate(t), @"\bn?(var)?char\s*\(\s*\w+\s*\)", "$0 COLLATE NOCASE", RegexOptions.IgnoreCase), @"\bint\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s*PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase)
                .Replace("CREATE TABLE tmp_", "CREATE TEMP TABLE tmp_"), null);
        }
        else if (first.Is("drop") && t.Count > 2 && t[1].Is("table")) Exec("DROP TABLE IF EXISTS " + t[2].Text, null);
        else
        {
            string dropAfter = OpenXml(t, ctx, out t);
            try
            {
                var r = Run(Translate(t), ctx.Vars);
                if (r is ResultSet) ctx.Results.Add(r);
                else if (first.Is("insert") || first.Is("update") || first.Is("delete")) ctx.Results.Add(r);
            }
            finally { if (dropAfter != null) Exec("DROP TABLE IF EXISTS " + dropAfter, null); }
        }
    }

    void Execute(List<Token> t, Context ctx)
    {
        if (t[1].IsP("("))
        {
            string sql = Text(Eval(t.GetRange(2, Close(t, 1) - 2), ctx));
            var inner = Tokenize(sql);
            int i = 0;
            Run(Parse(inner, ref i, false), ctx);
            return;
        }
        // Only sp_xml_preparedocument and sp_xml_removedocument can be called from inside a batch.
        // Unlike SQL Server, calling a procedure defined with CREATE PROCEDURE through EXEC here
        // fails with "Could not find stored procedure".
        string proc = t[1].Text.Trim('"');
        var args = t.Skip(2).Where(x => !x.IsP(",") && !x.Is("output") && !x.Is("out")).ToList();
        if (proc.Equals("sp_xml_preparedocument", StringComparison.OrdinalIgnoreCase))
        {
            var doc = new XmlDocument();
            doc.LoadXml(Text(ctx.Vars[args[1].Text]));
            long h = nextHandle++;
            xmlDocs[h] = doc;
            ctx.Vars[args[0].Text] = h;
        }
        else if (proc.Equals("sp_xml_removedocument", StringComparison.OrdinalIgnoreCase))
        {
            if (ctx.Vars[args[0].Text] is long h) xmlDocs.Remove(h);
        }
        else throw new SqlError("Could not find stored procedure '" + proc + "'.");
    }

    // OPENXML(@h, 'path', 2) WITH (col type, ...) is read into a temporary table.
    string OpenXml(List<Token> src, Context ctx, out List<Token> t)
    {
        t = src;
        int at = src.FindIndex(x => x.Is("openxml"));
        if (at < 0) return null;
        t = new List<Token>(src);
        int close = Close(t, at + 1);
        var doc = xmlDocs[Convert.ToInt64(ctx.Vars[t[at + 2].Text])];
        // The flags argument is ignored. Each column is looked up first as a child element and
        // then as an attribute, whereas SQL Server picks attribute-centric or element-centric
        // mapping from the flags. Only the first OPENXML in a statement is replaced.
        string path = t[at + 4].Text;
        int withOpen = close + 2, withClose = Close(t, withOpen);
        var cols = new List<string>();
        var defs = new List<string>();
        int depth = 0;
        var current = new List<Token>();
        for (int i = withOpen + 1; i <= withClose; i++)
        {
            if (t[i].IsP("(")) depth++;
            if (t[i].IsP(")")) depth--;
            if ((depth == 0 && t[i].IsP(",")) || i == withClose)
            {
                cols.Add(current[0].Text.Trim('"'));
                defs.Add(Join(current));
                current = new List<Token>();
            }
            else current.Add(t[i]);
        }
        string table = "tmp_openxml";
        Exec("DROP TABLE IF EXISTS " + table, null);
        Exec("CREATE TEMP TABLE " + table + " (" + string.Join(",", defs) + ")", null);
        foreach (XmlNode node in doc.SelectNodes(path))
        {
            var vals = new Dictionary<string, object>();
            for (int k = 0; k < cols.Count; k++)
            {
                XmlNode v = node[cols[k]] ?? (XmlNode)node.Attributes?[cols[k]];
                vals["@c" + k] = v?.InnerText;
            }
            Exec("INSERT INTO " + table + " VALUES (" + string.Join(",", vals.Keys) + ")", vals);
        }
        t.RemoveRange(at, withClose - at + 1);
        t.Insert(at, new Token('W', table));
        return table;
    }

    // BULK INSERT table FROM 'file' WITH (FIELDTERMINATOR = '|', ROWTERMINATOR = '\n', FIRSTROW = 2)
    void BulkInsert(List<Token> t, Context ctx)
    {
        string table = t[2].Text;
        int from = t.FindIndex(x => x.Is("from"));
        string file = t[from + 1].Kind == 'S' ? t[from + 1].Text : Text(ctx.Vars[t[from + 1].Text]);
        string field = "\t", row = "\n";
        int firstRow = 1;
        for (int i = from + 2; i + 2 < t.Count; i++)
        {
            if (t[i].Is("fieldterminator")) field = Unescape(t[i + 2].Text);
            if (t[i].Is("rowterminator")) row = Unescape(t[i + 2].Text);
            if (t[i].Is("firstrow")) firstRow = int.Parse(t[i + 2].Text);
        }
        int columns = Query("PRAGMA table_info(" + table + ")", null).Rows.Count;
        var lines = File.ReadAllText(file).Split(new[] { row }, StringSplitOptions.None);
        int count = 0;
        for (int n = firstRow - 1; n < lines.Length; n++)
        {
            string line = lines[n].TrimEnd('\r');
            if (line.Length == 0) continue;
            var fields = line.Split(new[] { field }, StringSplitOptions.None);
            if (fields.Length != columns)
                throw new SqlError("Bulk load data conversion error: row " + (n + 1) + " of file \"" + Path.GetFileName(file) + "\" has " + fields.Length + " columns, the table has " + columns + ".");
            var vals = new Dictionary<string, object>();
            for (int k = 0; k < fields.Length; k++) vals["@c" + k] = fields[k].Length == 0 ? null : fields[k];
            Exec("INSERT INTO " + table + " VALUES (" + string.Join(",", vals.Keys) + ")", vals);
            count++;
        }
        ctx.Results.Add(count);
    }

    static string Unescape(string s) { return s.Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\t", "\t"); }

    // ---- SQLite ----

    void Exec(string sql, Dictionary<string, object> vars) { Run(sql, vars); }

    ResultSet Query(string sql, Dictionary<string, object> vars) { return Run(sql, vars) as ResultSet ?? new ResultSet { Types = new char[0] }; }

    object Run(string sql, Dictionary<string, object> vars)
    {
        using (var cmd = db.CreateCommand())
        {
            cmd.CommandText = sql;
            foreach (Match m in Regex.Matches(sql, @"@\w+"))
            {
                if (cmd.Parameters.Contains(m.Value)) continue;
                if (vars == null || !vars.TryGetValue(m.Value, out var v)) throw new SqlError("Must declare the scalar variable \"" + m.Value + "\".");
                cmd.Parameters.AddWithValue(m.Value, ToDb(v));
            }
            using (var r = cmd.ExecuteReader())
            {
                if (r.FieldCount == 0) return r.RecordsAffected;
                var rs = new ResultSet();
                var decl = new string[r.FieldCount];
                for (int i = 0; i < r.FieldCount; i++)
                {
                    rs.Columns.Add(r.GetName(i));
                    try { decl[i] = r.GetDataTypeName(i).ToLowerInvariant(); } catch (Exception) { decl[i] = ""; }
                }
                while (r.Read())
                {
                    var row = new object[r.FieldCount];
                    for (int i = 0; i < row.Length; i++) row[i] = FromDb(r.GetValue(i));
                    rs.Rows.Add(row);
                }
                rs.Types = new char[r.FieldCount];
                for (int i = 0; i < r.FieldCount; i++) rs.Types[i] = ColumnType(decl[i], rs.Rows.Select(x => x[i]).Where(x => x != null).ToList());
                return rs;
            }
        }
    }

    static char ColumnType(string decl, List<object> values)
    {
        if (values.Count > 0 && values.All(v => v is string s && Regex.IsMatch(s, @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d(\.\d+)?$"))) return 'D';
        if (decl.Contains("date") || decl.Contains("time")) return 'D';
        if (values.Any(v => v is string)) return 'S';
        if (values.Any(v => v is double) || decl.Contains("dec") || decl.Contains("num") || decl.Contains("money") || decl.Contains("real") || decl.Contains("float")) return 'F';
        if (values.Count > 0 || decl.Contains("int") || decl == "bit") return 'I';
        return 'S';
    }
}
