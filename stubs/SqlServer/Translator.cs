// Stand-in for SQL Server used to run this library here, handing the work to PostgreSQL.
// This file: turns the T-SQL the library sends into PostgreSQL (only the constructs its SQL uses).
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Rewrites T-SQL text into PostgreSQL. Lex cuts the text into tokens, and Parse groups them into
/// statements, nesting IF, ELSE and BEGIN...END. Sql then rewrites PIVOT, TOP, a missing FROM or
/// INTO and several functions, and Emit writes the result with names lowercased and double-quoted
/// and with dbo. dropped. CreateTable maps column types and adds rowversion triggers. Only a subset
/// of T-SQL is handled, unlike SQL Server.
/// </summary>
enum K { Word, Name, Str, Num, Param, Temp, Op }

/// <summary>A token; Name is a [bracketed] or "quoted" name, Op is also used for generated text.</summary>
sealed class Tok
{
    public K Kind; public string Text;
    public Tok(K k, string t) { Kind = k; Text = t; }
    public string U => Kind == K.Word ? Text.ToUpperInvariant() : null;
    public bool Is(string s) => (Kind == K.Word || Kind == K.Op) && string.Equals(Text, s, StringComparison.OrdinalIgnoreCase);
    public bool IsName => Kind is K.Word or K.Name or K.Temp;
}

abstract class Stmt { }
sealed class Simple : Stmt { public List<Tok> T; }
sealed class IfStmt : Stmt { public List<Tok> Cond; public Stmt Then, Else; }
sealed class Block : Stmt { public List<Stmt> Body = new(); }

static class Translator
{
    // PostgreSQL reserved words that T-SQL lets pass as plain names.
    static readonly HashSet<string> PgReserved = new(StringComparer.OrdinalIgnoreCase)
    { "LIMIT", "ANALYSE", "ANALYZE", "ARRAY", "ASYMMETRIC", "BOTH", "DO", "LATERAL", "LEADING", "LOCALTIME",
      "LOCALTIMESTAMP", "PLACING", "RETURNING", "SYMMETRIC", "TRAILING", "VARIADIC", "WINDOW" };

    static readonly HashSet<string> StmtStart = new(StringComparer.OrdinalIgnoreCase)
    { "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "IF", "BEGIN", "END", "ELSE", "CREATE", "DROP", "DECLARE",
      "EXEC", "EXECUTE", "PRINT", "RETURN", "TRUNCATE", "ALTER", "WHILE" };

    // ---------- lexing ----------

    public static List<Tok> Lex(string s)
    {
        var list = new List<Tok>();
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            char nx = i + 1 < s.Length ? s[i + 1] : '\0';
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && nx == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && nx == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? s.Length : e + 2; continue; }
            if ((c == 'N' || c == 'n') && nx == '\'') { i++; c = '\''; }
            int st = i;
            if (c == '\'')
            {
                i++;
                while (i < s.Length)
                {
                    if (s[i] == '\'') { if (i + 1 < s.Length && s[i + 1] == '\'') i += 2; else { i++; break; } }
                    else i++;
                }
                list.Add(new Tok(K.Str, s[st..i]));
            }
            else if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                var sb = new StringBuilder(); i++;
                while (i < s.Length)
                {
                    if (s[i] == close) { if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                list.Add(new Tok(K.Name, sb.ToString()));
            }
            else if (c == '@' || c == '#' || char.IsLetter(c) || c == '_')
            {
                i++;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '$' or '@' or '#')) i++;
                list.Add(new Tok(c == '@' ? K.Param : c == '#' ? K.Temp : K.Word, s[st..i]));
            }
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(nx)))
            {
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < s.Length && (s[i] == 'e' || s[i] == 'E')) { i++; if (i < s.Length && (s[i] == '+' || s[i] == '-')) i++; while (i < s.Length && char.IsDigit(s[i])) i++; }
                list.Add(new Tok(K.Num, s[st..i]));
            }
            else
            {
                string two = s.Substring(i, Math.Min(2, s.Length - i));
                int n = two is "<>" or "!=" or "<=" or ">=" or "||" or "::" ? 2 : 1;
                list.Add(new Tok(K.Op, s.Substring(i, n)));
                i += n;
            }
        }
        return list;
    }

    // ---------- statements ----------

    public static List<Stmt> Parse(List<Tok> t)
    {
        int i = 0; var list = new List<Stmt>();
        while (true)
        {
            while (i < t.Count && t[i].Text == ";") i++;
            if (i >= t.Count) return list;
            list.Add(ParseOne(t, ref i));
        }
    }

    static Stmt ParseOne(List<Tok> t, ref int i)
    {
        while (i < t.Count && t[i].Text == ";") i++;
        if (i >= t.Count) return new Block();
        var u = t[i].U;
        if (u == "IF")
        {
            var s = new IfStmt { Cond = new() };
            int depth = 0; i++;
            while (i < t.Count && !(depth == 0 && t[i].Kind == K.Word && StmtStart.Contains(t[i].Text)))
            {
                if (t[i].Text == "(") depth++; else if (t[i].Text == ")") depth--;
                s.Cond.Add(t[i++]);
            }
            s.Then = ParseOne(t, ref i);
            int j = i; while (j < t.Count && t[j].Text == ";") j++;
            if (j < t.Count && t[j].U == "ELSE") { i = j + 1; s.Else = ParseOne(t, ref i); }
            return s;
        }
        if (u == "BEGIN" && !(i + 1 < t.Count && t[i + 1].U is "TRAN" or "TRANSACTION"))
        {
            var b = new Block(); i++;
            while (true)
            {
                while (i < t.Count && t[i].Text == ";") i++;
                if (i >= t.Count) throw new Exception("BEGIN without END");
                if (t[i].U == "END") { i++; return b; }
                b.Body.Add(ParseOne(t, ref i));
            }
        }
        // a plain statement: up to ';' or the next statement's first word
        int start = i; string kind = u;
        bool sawSet = false, sawValues = false, sawSelect = false;
        int d = 0, cases = 0;
        if (kind == "CREATE" && i + 1 < t.Count && t[i + 1].U is "VIEW" or "FUNCTION" or "PROCEDURE" or "TRIGGER")
        { i = t.Count; return new Simple { T = t.GetRange(start, i - start) }; }
        i++;
        for (; i < t.Count; i++)
        {
            var x = t[i];
            if (x.Text == "(") { d++; continue; }
            if (x.Text == ")") { d--; continue; }
            if (d > 0) continue;
            if (x.Text == ";") break;
            var w = x.U;
            if (w == null) continue;
            if (w == "CASE") { cases++; continue; }
            if (w == "END" && cases > 0) { cases--; continue; }
            if (cases > 0) continue;
            if (w == "VALUES") sawValues = true;
            string prev = t[i - 1].U;
            if (w == "SET" && kind == "UPDATE" && !sawSet) { sawSet = true; continue; }
            if (w == "SELECT")
            {
                if (prev is "UNION" or "ALL" or "EXCEPT" or "INTERSECT") continue;
                if (kind == "INSERT" && !sawValues && !sawSelect) { sawSelect = true; continue; }
            }
            if ((w is "DELETE" or "UPDATE") && prev == "ON") continue;
            if (w == "IF" && prev is "TABLE" or "VIEW" or "FUNCTION" or "DATABASE" or "INDEX" or "PROCEDURE" or "TRIGGER") continue;
            if (StmtStart.Contains(w)) break;
        }
        var st = new Simple { T = t.GetRange(start, i - start) };
        if (i < t.Count && t[i].Text == ";") i++;
        return st;
    }

    // ---------- expressions ----------

    /// <summary>The T-SQL statement as PostgreSQL text; param gives the placeholder of each @name.</summary>
    public static string Sql(List<Tok> t, Func<string, string> param, long? scopeIdentity)
    {
        t = Pivot(new List<Tok>(t));
        t = Top(t);
        if (t.Count > 1 && t[0].U == "DELETE" && t[1].U != "FROM") t.Insert(1, new Tok(K.Op, "FROM"));
        if (t.Count > 1 && t[0].U == "INSERT" && t[1].U != "INTO") t.Insert(1, new Tok(K.Op, "INTO"));
        return Emit(Tx(t, scopeIdentity), param);
    }

    public static int Close(List<Tok> t, int open)
    {
        int d = 0;
        for (int i = open; i < t.Count; i++)
        {
            if (t[i].Text == "(" && t[i].Kind == K.Op) d++;
            else if (t[i].Text == ")" && t[i].Kind == K.Op && --d == 0) return i;
        }
        throw new Exception("unbalanced parentheses");
    }

    /// <summary>Splits t[from..to) on top-level commas.</summary>
    public static List<List<Tok>> Split(List<Tok> t, int from, int to)
    {
        var res = new List<List<Tok>> { new() };
        int d = 0;
        for (int i = from; i < to; i++)
        {
            if (t[i].Text == "(") d++; else if (t[i].Text == ")") d--;
            if (d == 0 && t[i].Text == ",") { res.Add(new()); continue; }
            res[^1].Add(t[i]);
        }
        return res;
    }

    static Tok Op(string s) => new(K.Op, s);

    static List<Tok> Tx(List<Tok> t, long? scopeIdentity)
    {
        var o = new List<Tok>();
        for (int i = 0; i < t.Count; i++)
        {
            var x = t[i]; var u = x.U;
            bool call = u != null && i + 1 < t.Count && t[i + 1].Text == "(";
            if (call && u is "CONVERT" or "TRY_CONVERT")
            {
                int e = Close(t, i + 1); var a = Split(t, i + 2, e);
                // TRY_CONVERT becomes a plain CAST, so a value that cannot convert raises an error
                // here, where SQL Server gives NULL. A third style argument of CONVERT is dropped,
                // so formats such as date styles are not applied.
                o.Add(Op("CAST(")); o.AddRange(Tx(a[1], scopeIdentity)); o.Add(Op("AS " + MapType(a[0]) + ")"));
                i = e; continue;
            }
            if (call && u == "CAST")
            {
                int e = Close(t, i + 1), asAt = -1, d = 0;
                for (int j = i + 2; j < e; j++)
                {
                    if (t[j].Text == "(") d++; else if (t[j].Text == ")") d--;
                    else if (d == 0 && t[j].U == "AS") asAt = j;
                }
                o.Add(Op("CAST(")); o.AddRange(Tx(t.GetRange(i + 2, asAt - i - 2), scopeIdentity));
                o.Add(Op("AS " + MapType(t.GetRange(asAt + 1, e - asAt - 1)) + ")"));
                i = e; continue;
            }
            if (call && u == "DATEDIFF")
            {
                int e = Close(t, i + 1); var a = Split(t, i + 2, e);
                // Only the day datepart is accepted, while SQL Server also takes month, hour,
                // minute and others. For days, subtracting the two dates counts the midnights
                // crossed, as SQL Server does.
                if (a[0][0].U is not ("DAY" or "DD" or "D")) throw new NotSupportedException("DATEDIFF supports day only");
                o.Add(Op("(CAST(")); o.AddRange(Tx(a[2], scopeIdentity)); o.Add(Op("AS date) - CAST("));
                o.AddRange(Tx(a[1], scopeIdentity)); o.Add(Op("AS date))"));
                i = e; continue;
            }
            // COALESCE takes its type from all its arguments, but SQL Server's ISNULL returns the
            // type of its first argument. So here a longer replacement value is not cut to the
            // first expression's length.
            if (call && u == "ISNULL") { o.Add(Op("COALESCE")); continue; }
            if (call && u == "GETDATE") { o.Add(Op("CAST(clock_timestamp() AS timestamp(3))")); i = Close(t, i + 1); continue; }
            if (call && u == "NEWID") { o.Add(Op("gen_random_uuid()")); i = Close(t, i + 1); continue; }
            if (call && u == "SCOPE_IDENTITY") { o.Add(Op(scopeIdentity?.ToString() ?? "NULL")); i = Close(t, i + 1); continue; }
            if (u == "CROSS" && i + 1 < t.Count && t[i + 1].U == "APPLY") { o.Add(Op("CROSS JOIN LATERAL")); i++; continue; }
            if (u is "CLUSTERED" or "NONCLUSTERED") continue;
            o.Add(x);
        }
        return o;
    }

    /// <summary>SELECT [DISTINCT] TOP n ... becomes SELECT [DISTINCT] ... LIMIT n at the end of the same query level.</summary>
    static List<Tok> Top(List<Tok> t)
    {
        for (int s = t.Count - 1; s >= 0; s--)
        {
            if (t[s].U != "SELECT") continue;
            int k = s + 1;
            if (k < t.Count && t[k].U == "DISTINCT") k++;
            if (k >= t.Count || t[k].U != "TOP") continue;
            int nEnd = t[k + 1].Text == "(" ? Close(t, k + 1) : k + 1;
            var n = t.GetRange(k + 1, nEnd - k);
            t.RemoveRange(k, nEnd - k + 1);
            int d = 0, end = k;
            for (; end < t.Count; end++)
            {
                if (t[end].Text == "(") d++;
                else if (t[end].Text == ")") { if (d == 0) break; d--; }
                else if (d == 0 && (t[end].Text == ";" || t[end].U is "UNION" or "EXCEPT" or "INTERSECT")) break;
            }
            t.Insert(end, Op("LIMIT"));
            t.InsertRange(end + 1, n);
        }
        return t;
    }

    /// <summary>(derived) AS L PIVOT (SUM(v) FOR c IN ([a],[b])) AS P becomes a grouped derived table of CASE sums.</summary>
    static List<Tok> Pivot(List<Tok> t)
    {
        int p = t.FindIndex(x => x.U == "PIVOT");
        if (p < 0) return t;
        var alias = t[p - 1];
        int close = t[p - 2].U == "AS" ? p - 3 : p - 2;
        int open = close;
        for (int d = 0; open >= 0; open--)
        {
            if (t[open].Text == ")") d++; else if (t[open].Text == "(" && --d == 0) break;
        }
        int pe = Close(t, p + 1);
        var spec = t.GetRange(p + 2, pe - p - 2);             // SUM ( v ) FOR c IN ( ... )
        string agg = spec[0].Text;
        int ae = Close(spec, 1);
        var value = spec.GetRange(2, ae - 2);
        var col = spec[ae + 2];
        int ve = Close(spec, ae + 4);
        var vals = Split(spec, ae + 5, ve).Select(v => v[0]).ToList();
        int after = pe + 1;
        if (after < t.Count && t[after].U == "AS") after++;
        var palias = t[after];
        // grouping columns: the derived table's columns other than the pivot and value columns
        var inner = t.GetRange(open + 1, close - open - 1);
        int from = 1, d2 = 0, fe = from;
        for (; fe < inner.Count; fe++)
        {
            if (inner[fe].Text == "(") d2++; else if (inner[fe].Text == ")") d2--;
            else if (d2 == 0 && inner[fe].U == "FROM") break;
        }
        string Nm(Tok x) => x.Kind == K.Name ? "[" + x.Text + "]" : x.Text;
        string vname = value[^1].Text, cname = col.Text;
        var groups = Split(inner, from, fe).Select(item => item[^1])
            .Where(x => !x.Text.Equals(vname, StringComparison.OrdinalIgnoreCase) && !x.Text.Equals(cname, StringComparison.OrdinalIgnoreCase))
            .Select(x => Nm(alias) + "." + Nm(x)).ToList();
        var sums = vals.Select(v => $"{agg}(CASE WHEN CAST({Nm(alias)}.{Nm(col)} AS text) = '{v.Text.Replace("'", "''")}' THEN {Nm(alias)}.{string.Join("", value.Select(Nm))} END) AS [{v.Text}]");
        var rep = Lex("(SELECT " + string.Join(", ", groups.Concat(sums)) + " FROM (");
        rep.AddRange(inner);
        rep.AddRange(Lex(") AS " + Nm(alias) + (groups.Count > 0 ? " GROUP BY " + string.Join(", ", groups) : "") + ") AS " + Nm(palias)));
        var res = t.GetRange(0, open);
        res.AddRange(rep);
        res.AddRange(t.GetRange(after + 1, t.Count - after - 1));
        return res;
    }

    public static string MapType(List<Tok> t)
    {
        string args = t.Count > 1 ? string.Concat(t.Skip(1).Select(x => x.Text)) : "";
        // Character types lose their length argument and become case-insensitive citext, so a
        // value longer than the declared size is stored instead of failing as in SQL Server.
        // TINYINT becomes smallint, so -1 or 300 are accepted where SQL Server rejects them. BIT
        // becomes smallint too, so 2 stays 2 where SQL Server stores 1.
        return t[0].Text.ToUpperInvariant() switch
        {
            "INT" or "INTEGER" => "integer",
            "BIGINT" => "bigint",
            "SMALLINT" or "TINYINT" or "BIT" => "smallint",
            "MONEY" => "numeric(19,4)",
            "SMALLMONEY" => "numeric(10,4)",
            "DECIMAL" or "NUMERIC" => "numeric" + (args == "" ? "(18,0)" : args),
            "FLOAT" => "double precision",
            "REAL" => "real",
            "DATETIME" or "SMALLDATETIME" or "DATETIME2" => "timestamp(3)",
            "DATE" => "date",
            "NVARCHAR" or "VARCHAR" or "NCHAR" or "CHAR" or "NTEXT" or "TEXT" or "SYSNAME" => "citext",
            "UNIQUEIDENTIFIER" => "uuid",
            "ROWVERSION" or "TIMESTAMP" or "VARBINARY" or "BINARY" or "IMAGE" => "bytea",
            _ => string.Join(" ", t.Select(x => x.Text))
        };
    }

    public static string Emit(List<Tok> t, Func<string, string> param = null)
    {
        var sb = new StringBuilder();
        string prev = null;
        for (int i = 0; i < t.Count; i++)
        {
            var x = t[i];
            if (x.IsName && x.Kind != K.Temp && x.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 1 < t.Count && t[i + 1].Text == ".")
            { i++; continue; }
            string s = x.Kind switch
            {
                K.Name or K.Temp => Quote(x.Text.ToLowerInvariant()),
                K.Word when PgReserved.Contains(x.Text) => Quote(x.Text.ToLowerInvariant()),
                K.Param => param != null ? param(x.Text) : throw new Exception($"Must declare the scalar variable \"{x.Text}\"."),
                _ => x.Text
            };
            if (sb.Length > 0 && x.Text != "." && prev != ".") sb.Append(' ');
            sb.Append(s);
            prev = x.Kind == K.Op ? x.Text : null;
        }
        return sb.ToString();
    }

    public static string Quote(string s) => "\"" + s.Replace("\"", "\"\"") + "\"";

    // ---------- DDL ----------

    /// <summary>CREATE TABLE, plus a trigger for each rowversion column. Returns the statements to run.</summary>
    public static List<string> CreateTable(List<Tok> t)
    {
        int open = t.FindIndex(x => x.Text == "(");
        var nameToks = t.GetRange(2, open - 2);
        bool temp = nameToks[^1].Kind == K.Temp;
        string table = Emit(nameToks);
        int e = Close(t, open);
        var cols = new List<string>(); var rowversions = new List<string>();
        foreach (var item in Split(t, open + 1, e))
        {
            if (item.Count == 0) continue;
            if (item[0].U is "CONSTRAINT" or "PRIMARY" or "UNIQUE" or "FOREIGN" or "CHECK") { cols.Add(Emit(Tx(item.Where(x => x.U != "ASC").ToList(), null))); continue; }
            string col = Emit(item.GetRange(0, 1));
            int te = item.Count > 2 && item[2].Text == "(" ? Close(item, 2) : 1;
            var typeToks = item.GetRange(1, te);
            if (typeToks[0].U is "ROWVERSION" or "TIMESTAMP") rowversions.Add(col.Trim('"').ToLowerInvariant());
            var rest = new List<Tok>();
            for (int j = te + 1; j < item.Count; j++)
            {
                if (item[j].U == "IDENTITY")
                {
                    rest.Add(Op("GENERATED BY DEFAULT AS IDENTITY"));
                    // The IDENTITY seed and increment are skipped, so numbering starts at 1 and
                    // steps by 1 whatever was declared. BY DEFAULT also accepts explicit values,
                    // which SQL Server refuses unless IDENTITY_INSERT is on.
                    if (j + 1 < item.Count && item[j + 1].Text == "(") j = Close(item, j + 1);
                }
                else if (item[j].U != "ROWGUIDCOL") rest.Add(item[j]);
            }
            cols.Add(col + " " + MapType(typeToks) + " " + Emit(Tx(rest, null)));
        }
        var res = new List<string> { $"CREATE {(temp ? "TEMP " : "")}TABLE {table} ({string.Join(", ", cols)})" };
        string plain = table.Trim('"').ToLowerInvariant();
        foreach (var rv in rowversions)
        {
            string fn = Quote("_rv_" + plain + "_" + rv);
            res.Add($"CREATE OR REPLACE FUNCTION {fn}() RETURNS trigger LANGUAGE plpgsql AS $f$BEGIN NEW.{Quote(rv)} := int8send(nextval('_rowversion')); RETURN NEW; END$f$");
            res.Add($"CREATE TRIGGER {Quote("_rv_" + rv)} BEFORE INSERT OR UPDATE ON {table} FOR EACH ROW EXECUTE FUNCTION {fn}()");
        }
        return res;
    }
}
