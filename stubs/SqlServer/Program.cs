// Stand-in for SQL Server used to run this library here, handing the work to PostgreSQL.
// This file: the listener and the sessions (login, SQL batches, sp_executesql calls) and how each
// statement is run on PostgreSQL through Npgsql and answered.
// Settings: AR_SQL_PORT (port to listen on, default 14333), AR_PG_PORT (PostgreSQL, default 55432).
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

static class Program
{
    public static int PgPort;

    static void Main()
    {
        // Statements go to PostgreSQL one at a time with $n placeholders: no rewriting by Npgsql.
        AppContext.SetSwitch("Npgsql.EnableSqlRewriting", false);
        int port = int.Parse(Environment.GetEnvironmentVariable("AR_SQL_PORT") ?? "14333");
        PgPort = int.Parse(Environment.GetEnvironmentVariable("AR_PG_PORT") ?? "55432");
        var v4 = new TcpListener(IPAddress.Loopback, port);
        v4.Start();
        new Thread(() => Accept(v4)) { IsBackground = true }.Start();
        try { var v6 = new TcpListener(IPAddress.IPv6Loopback, port); v6.Start(); new Thread(() => Accept(v6)) { IsBackground = true }.Start(); }
        catch (SocketException) { }
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, PostgreSQL on port {PgPort}");
        Thread.Sleep(Timeout.Infinite);
    }

    static void Accept(TcpListener l)
    {
        while (true)
        {
            var c = l.AcceptTcpClient();
            c.NoDelay = true;
            new Thread(() => new Session(c).Run()) { IsBackground = true }.Start();
        }
    }
}

sealed class Session
{
    static readonly object prepLock = new();
    static readonly Dictionary<string, int> prepared = new();   // database -> generation (a fresh Npgsql type cache per creation)
    static int generation;

    readonly TcpClient client;
    TdsStream tds;
    NpgsqlConnection pg;
    string db;
    long rowcount;                  // SET ROWCOUNT cap, 0 = none
    long? scopeIdentity;            // last identity value this session inserted
    readonly Dictionary<string, string> identityColumns = new();

    public Session(TcpClient c) { client = c; }

    static string ConnString(string db, string app) =>
        $"Host=127.0.0.1;Port={Program.PgPort};Username=postgres;Database={db};Pooling=false;Application Name={app};Timezone={TimeZoneInfo.Local.Id}";

    // What the stand-in needs in every database it uses, made once.
    static readonly string[] PrepSql =
    {
        "CREATE EXTENSION IF NOT EXISTS citext",
        "CREATE SEQUENCE IF NOT EXISTS _rowversion",
        // int LIKE text, as SQL Server converts the number (filters like A.HQID LIKE @HQID)
        "CREATE OR REPLACE FUNCTION _int_like(integer, citext) RETURNS boolean LANGUAGE sql IMMUTABLE AS $f$SELECT $1::text ILIKE $2::text$f$",
        "DO $d$BEGIN CREATE OPERATOR ~~ (LEFTARG = integer, RIGHTARG = citext, FUNCTION = _int_like); EXCEPTION WHEN duplicate_function THEN NULL; END$d$",
    };

    static int Prepare(string db)
    {
        lock (prepLock)
        {
            if (prepared.TryGetValue(db, out var g)) return g;
            using var c = new NpgsqlConnection(ConnString(db, "ar-standin-prep"));
            c.Open();
            foreach (var sql in PrepSql) { using var cmd = new NpgsqlCommand(sql, c); cmd.ExecuteNonQuery(); }
            return prepared[db] = ++generation;
        }
    }

    void Open()
    {
        int gen = Prepare(db);
        pg?.Dispose();
        pg = new NpgsqlConnection(ConnString(db, "ar-standin-" + gen));
        pg.Open();
        identityColumns.Clear();
    }

    public void Run()
    {
        try
        {
            tds = new TdsStream(client.GetStream());
            while (tds.Read() is { } m)
            {
                switch (m.type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: if (!Login(m.data)) return; break;
                    case 0x01:
                    case 0x03:
                        Reset(m.status);
                        if (m.type == 0x01)
                        {
                            int h = BitConverter.ToInt32(m.data, 0);
                            Execute(Encoding.Unicode.GetString(m.data, h, m.data.Length - h), new(StringComparer.OrdinalIgnoreCase), false);
                        }
                        else Rpc(m.data);
                        break;
                    default:   // attention or transaction request: acknowledge
                    {
                        var w = new TokenWriter();
                        // Any message type not handled above, transaction manager requests
                        // included, gets just a DONE: no transaction is begun, committed or rolled
                        // back here, unlike SQL Server.
                        w.Done(0xFD, m.type == 0x06 ? 0x20 : 0, 0, 0);
                        tds.Send(0x04, w.ToArray());
                        break;
                    }
                }
            }
        }
        catch (IOException) { }
        catch (Exception ex) { Console.Error.WriteLine("session: " + ex); }
        finally { pg?.Dispose(); client.Close(); }
    }

    void PreLogin()
    {
        // VERSION, ENCRYPTION = 2 (not supported), INSTOPT, THREADID (empty), MARS = 0
        byte[] r = { 0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF,
                     16, 0, 0, 0, 0, 0, 0x02, 0x00, 0x00 };
        tds.Send(0x04, r);
    }

    bool Login(byte[] d)
    {
        // Only the database name is read from the login record; the user name and password are
        // never checked, so any login succeeds if the database opens, whereas SQL Server rejects
        // unknown users and wrong passwords.
        int off = BitConverter.ToUInt16(d, 68), len = BitConverter.ToUInt16(d, 70);
        string name = Encoding.Unicode.GetString(d, off, 2 * len);
        db = name == "" || name.Equals("master", StringComparison.OrdinalIgnoreCase) ? "postgres" : name.ToLowerInvariant();
        var w = new TokenWriter();
        try { Open(); }
        catch (Exception ex)
        {
            w.Error(4060, $"Cannot open database \"{name}\" requested by the login. {ex.Message}");
            w.Done(0xFD, 0x02, 0, 0);
            tds.Send(0x04, w.ToArray());
            return false;
        }
        w.EnvChange(1, name == "" ? "master" : name, "master");
        w.U8(0xE3); w.U16(8); w.U8(7); w.U8(5); w.Bytes(TokenWriter.Collation); w.U8(0);
        w.EnvChange(4, "4096", "4096");
        w.LoginAck();
        w.Done(0xFD, 0, 0, 0);
        tds.Send(0x04, w.ToArray());
        return true;
    }

    /// <summary>The reset flag of a pooled connection's first request: drop temp tables and the row cap.</summary>
    void Reset(byte status)
    {
        if (pg.State != ConnectionState.Open) { try { Open(); } catch { } }
        if ((status & 0x18) == 0) return;
        rowcount = 0; scopeIdentity = null; identityColumns.Clear();
        try { NonQuery("DISCARD TEMP"); }
        catch { try { Open(); } catch { } }   // e.g. the database was dropped and made again
    }

    void Rpc(byte[] data)
    {
        var w = new TokenWriter();
        List<Param> ps;
        try { ps = new RpcReader(data).ReadCall(); }
        catch (Exception ex) { Fail(w, ex, true); return; }
        var dict = new Dictionary<string, Param>(StringComparer.OrdinalIgnoreCase);
        foreach (var p in ps.Skip(2)) dict[p.Name] = p;
        Execute((string)ps[0].Value, dict, true);
    }

    void Fail(TokenWriter w, Exception ex, bool rpc)
    {
        string msg = ex is PostgresException pe ? $"{pe.MessageText} ({pe.SqlState})" : ex.Message;
        Console.Error.WriteLine("error: " + msg);
        // Every failure is reported as error 50000 with the PostgreSQL or .NET message text, not
        // with the error number SQL Server would give for the same fault.
        w.Error(50000, msg);
        w.Done(rpc ? 0xFE : 0xFD, 0x02, rpc ? 0xE0 : 0, 0);
        tds.Send(0x04, w.ToArray());
    }

    void Execute(string text, Dictionary<string, Param> ps, bool rpc)
    {
        var w = new TokenWriter();
        try
        {
            foreach (var s in Translator.Parse(Translator.Lex(text))) Exec(s, w, ps, rpc);
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("while running: " + text);
            Fail(w, ex, rpc);
            return;
        }
        if (rpc) { w.ReturnStatus(0); w.Done(0xFE, 0, 0xE0, 0); }
        else if (w.Empty) w.Done(0xFD, 0, 0, 0);
        else w.EndBatch();
        tds.Send(0x04, w.ToArray());
    }

    void Exec(Stmt s, TokenWriter w, Dictionary<string, Param> ps, bool rpc)
    {
        switch (s)
        {
            case Block b:
                foreach (var x in b.Body) Exec(x, w, ps, rpc);
                break;
            case IfStmt f:
            {
                using var cmd = Command(f.Cond, ps, "SELECT CASE WHEN ", " THEN 1 ELSE 0 END");
                if (Convert.ToInt32(cmd.ExecuteScalar()) == 1) Exec(f.Then, w, ps, rpc);
                else if (f.Else != null) Exec(f.Else, w, ps, rpc);
                break;
            }
            case Simple x:
                Run(x.T, w, ps, rpc ? 0xFF : 0xFD);
                break;
        }
    }

    NpgsqlCommand Command(List<Tok> t, Dictionary<string, Param> ps, string prefix = "", string suffix = "")
    {
        var used = new List<Param>();
        string sql = Translator.Sql(t, name =>
        {
            if (!ps.TryGetValue(name, out var p)) throw new Exception($"Must declare the scalar variable \"{name}\".");
            int k = used.IndexOf(p);
            if (k < 0) { used.Add(p); k = used.Count - 1; }
            return "$" + (k + 1);
        }, scopeIdentity);
        var cmd = new NpgsqlCommand(prefix + sql + suffix, pg);
        foreach (var p in used) cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = p.Type, Value = p.Value });
        return cmd;
    }

    int NonQuery(string sql)
    {
        using var cmd = new NpgsqlCommand(sql, pg);
        return cmd.ExecuteNonQuery();
    }

    /// <summary>One plain statement; done is 0xFD (batch) or 0xFF (inside sp_executesql).</summary>
    void Run(List<Tok> t, TokenWriter w, Dictionary<string, Param> ps, int done)
    {
        string u0 = t[0].U, u1 = t.Count > 1 ? t[1].U : null;
        if (u0 == "SET")
        {
            if (u1 == "ROWCOUNT")
                rowcount = t[2].Kind == K.Param ? Convert.ToInt64(ps[t[2].Text].Value) : long.Parse(t[2].Text);
            w.Done(done, 0x01, 0, 0);    // other SET options are accepted and ignored
            return;
        }
        if (u1 == "DATABASE" && u0 is "CREATE" or "DROP")
        {
            string name = t[^1].Text.ToLowerInvariant();
            if (u0 == "CREATE") NonQuery("CREATE DATABASE " + Translator.Quote(name));
            else
            {
                // WITH (FORCE) ends other connections to the database, where SQL Server refuses to
                // drop a database that is in use.
                NonQuery($"DROP DATABASE IF EXISTS {Translator.Quote(name)} WITH (FORCE)");
                lock (prepLock) prepared.Remove(name);
            }
            w.Done(done, 0x01, 0, 0);
            return;
        }
        if (u0 == "CREATE" && u1 == "TABLE")
        {
            foreach (var sql in Translator.CreateTable(t)) NonQuery(sql);
            identityColumns.Clear();
            w.Done(done, 0x01, 0, 0);
            return;
        }
        if (u0 == "CREATE" && u1 == "VIEW")
        {
            int asAt = t.FindIndex(x => x.U == "AS");
            using var cmd = Command(t.GetRange(asAt + 1, t.Count - asAt - 1), ps, "CREATE VIEW " + Translator.Emit(t.GetRange(2, asAt - 2)) + " AS ");
            cmd.ExecuteNonQuery();
            w.Done(done, 0x01, 0, 0);
            return;
        }
        if (u0 == "CREATE" && u1 == "FUNCTION")
        {
            CreateFunction(t);
            w.Done(done, 0x01, 0, 0);
            return;
        }
        if (u0 is "CREATE" or "DROP" or "ALTER" or "TRUNCATE")
        {
            // CASCADE also drops the views and constraints that depend on the table or view; SQL
            // Server instead refuses to drop a table that a foreign key refers to and leaves
            // dependent views in place.
            using var cmd = Command(t, ps, "", u0 == "DROP" && u1 is "TABLE" or "VIEW" ? " CASCADE" : "");
            cmd.ExecuteNonQuery();
            identityColumns.Clear();
            w.Done(done, 0x01, 0, 0);
            return;
        }
        if (u0 is "SELECT" or "WITH")
        {
            using var cmd = Command(t, ps);
            using var r = cmd.ExecuteReader();
            int n = r.FieldCount;
            var rows = new List<object[]>();
            if (n > 0)
            {
                // The SET ROWCOUNT cap applies only to the rows a SELECT returns; UPDATE, DELETE
                // and INSERT here ignore it, while SQL Server also stops those at that count.
                long cap = rowcount > 0 ? rowcount : long.MaxValue;
                while (rows.Count < cap && r.Read()) { var v = new object[n]; r.GetValues(v); rows.Add(v); }
                w.Result(Enumerable.Range(0, n).Select(r.GetName).ToArray(), Enumerable.Range(0, n).Select(r.GetFieldType).ToArray(), rows);
            }
            w.Done(done, 0x11, 0xC1, rows.Count);
            return;
        }
        if (u0 == "INSERT")
        {
            // the identity column, if any, comes back through RETURNING so SCOPE_IDENTITY() knows it
            int k = u1 == "INTO" ? 2 : 1, e = k + 1;
            while (e + 1 < t.Count && t[e].Text == "." && t[e + 1].IsName) e += 2;
            string idcol = IdentityColumn(Translator.Emit(t.GetRange(k, e - k)));
            using var cmd = Command(t, ps, "", idcol == null ? "" : " RETURNING " + Translator.Quote(idcol));
            long count = 0;
            if (idcol == null) count = cmd.ExecuteNonQuery();
            else
            {
                using var r = cmd.ExecuteReader();
                while (r.Read()) { count++; scopeIdentity = Convert.ToInt64(r.GetValue(0)); }
            }
            w.Done(done, 0x11, 0xC3, count);
            return;
        }
        {
            using var cmd = Command(t, ps);
            int count = cmd.ExecuteNonQuery();
            if (u0 is "UPDATE" or "DELETE") w.Done(done, 0x11, u0 == "UPDATE" ? 0xC5 : 0xC4, count);
            else w.Done(done, 0x01, 0, 0);
        }
    }

    string IdentityColumn(string table)
    {
        if (identityColumns.TryGetValue(table, out var c)) return c;
        using var q = new NpgsqlCommand("SELECT attname::text FROM pg_attribute WHERE attrelid = to_regclass($1) AND attidentity <> '' AND NOT attisdropped", pg);
        q.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Text, Value = table });
        return identityColumns[table] = q.ExecuteScalar() as string;
    }

    /// <summary>CREATE FUNCTION f (@a int, ...) RETURNS TABLE AS RETURN (SELECT ...) as a SQL function;
    /// the columns and their types are learnt by preparing the SELECT.</summary>
    void CreateFunction(List<Tok> t)
    {
        int open = t.FindIndex(x => x.Text == "(");
        string name = Translator.Emit(t.GetRange(2, open - 2));
        int close = Translator.Close(t, open);
        var pnames = new List<string>(); var ptypes = new List<string>();
        foreach (var item in Translator.Split(t, open + 1, close))
        {
            if (item.Count == 0) continue;
            pnames.Add(item[0].Text);
            ptypes.Add(Translator.MapType(item.Skip(item[1].U == "AS" ? 2 : 1).TakeWhile(x => x.Text != "=").ToList()));
        }
        int ret = t.FindIndex(close, x => x.U == "RETURN");
        var body = t.GetRange(ret + 1, t.Count - ret - 1);
        if (body.Count > 0 && body[0].Text == "(" && Translator.Close(body, 0) == body.Count - 1) body = body.GetRange(1, body.Count - 2);
        string sql = Translator.Sql(body, n =>
        {
            int k = pnames.FindIndex(p => p.Equals(n, StringComparison.OrdinalIgnoreCase));
            if (k < 0) throw new Exception($"Must declare the scalar variable \"{n}\".");
            return "$" + (k + 1);
        }, null);
        string cols;
        using (var probe = new NpgsqlCommand($"SELECT * FROM ({sql}) AS q", pg))
        {
            foreach (var ty in ptypes) probe.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = DbType(ty), Value = DBNull.Value });
            using var r = probe.ExecuteReader(CommandBehavior.SchemaOnly);
            cols = string.Join(", ", Enumerable.Range(0, r.FieldCount).Select(i => Translator.Quote(r.GetName(i)) + " " + r.GetDataTypeName(i)));
        }
        NonQuery($"CREATE FUNCTION {name}({string.Join(", ", ptypes)}) RETURNS TABLE ({cols}) LANGUAGE sql AS $fn${sql}$fn$");
    }

    static NpgsqlDbType DbType(string pgType) => pgType.Split('(')[0] switch
    {
        "integer" => NpgsqlDbType.Integer,
        "bigint" => NpgsqlDbType.Bigint,
        "smallint" => NpgsqlDbType.Smallint,
        "numeric" => NpgsqlDbType.Numeric,
        "double precision" => NpgsqlDbType.Double,
        "real" => NpgsqlDbType.Real,
        "timestamp" => NpgsqlDbType.Timestamp,
        "date" => NpgsqlDbType.Date,
        "citext" => NpgsqlDbType.Citext,
        "uuid" => NpgsqlDbType.Uuid,
        "bytea" => NpgsqlDbType.Bytea,
        _ => NpgsqlDbType.Text
    };
}
