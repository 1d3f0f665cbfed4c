// Part of the SQL Server stand-in (T-SQL on PostgreSQL): one client connection's session. Runs the
// statement tree of a batch or procedure: variables, control of flow, transactions, TRY/CATCH,
// EXEC, and the translated statements on its own PostgreSQL connection, collecting every result.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Npgsql;

namespace SqlServerStandIn.TSql
{
    public sealed partial class Session : ISqlSession
    {
        sealed class Var { public string Type; public int Len; public object Value; public string Table; }
        sealed class Frame
        {
            public Dictionary<string, Var> Vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
            public List<BatchItem> Items;
            public decimal? ScopeIdentity;
            public int Depth;
            public int? Return;
            public List<string> Tables = new List<string>();
        }
        enum Flow { Next, Return }

        static readonly ConcurrentDictionary<string, List<Stmt>> Parsed = new ConcurrentDictionary<string, List<Stmt>>();
        static readonly ConditionalWeakTable<List<Token>, string> ExprCache = new ConditionalWeakTable<List<Token>, string>();

        readonly NpgsqlConnection _c;
        NpgsqlTransaction _tx;
        int _tranCount, _saves;
        bool _noCount;
        long _rowCount;
        TsqlError _caught;
        readonly Dictionary<string, string> _identCols = new Dictionary<string, string>();
        Dictionary<string, string> _names;

        public Session(string pgConnectionString)
        {
            _c = new NpgsqlConnection(pgConnectionString);
            _c.Open();
            Runtime.Ensure(_c, pgConnectionString);
            Sql("SET DateStyle = 'ISO, MDY'; SET search_path = public; SET client_min_messages = warning; SET TimeZone = '" + LocalZone() + "'");
        }

        static string LocalZone()
        {
            string id = TimeZoneInfo.Local.Id;
            return id.Contains("/") || id == "UTC" ? id.Replace("'", "") : "UTC";
        }

        public void Dispose() { try { _c.Dispose(); } catch { } }

        public void Reset()
        {
            RollbackAll();
            Sql("DISCARD TEMP; SET DateStyle = 'ISO, MDY'");
            _noCount = false; _rowCount = 0; _caught = null;
            _identCols.Clear();
        }

        // ---------- entry points ----------
        public BatchOutcome ExecuteBatch(string sql, IList<SqlParam> parameters)
        {
            var outc = new BatchOutcome();
            var f = new Frame { Items = outc.Items };
            try
            {
                foreach (var p in parameters ?? new SqlParam[0]) Declare(f, p.Name, p.SqlType, p.Value);
                RunList(Parse(sql, 1), f);
            }
            catch (Exception e) when (IsSqlError(e)) { Fail(outc, e); }
            finally { DropTables(f); }
            foreach (var p in (parameters ?? new SqlParam[0]).Where(x => x.IsOutput))
                outc.Outputs.Add(new SqlParam { Name = p.Name, SqlType = p.SqlType, Value = f.Vars.TryGetValue(p.Name, out var v) ? v.Value ?? DBNull.Value : DBNull.Value, IsOutput = true });
            return outc;
        }

        public BatchOutcome ExecuteProcedure(string name, IList<SqlParam> parameters)
        {
            var outc = new BatchOutcome();
            var f = new Frame { Items = outc.Items };
            var ps = parameters ?? new SqlParam[0];
            try
            {
                string n = name.Split('.').Last().Trim('[', ']');
                if (n.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    // The parameter definition in the second argument is skipped here, and the
                    // remaining parameters are declared from their own SqlType, whereas SQL Server
                    // takes their types from that definition and rejects a parameter it does not
                    // list.
                    var inner = ps.Skip(2).ToList();
                    var r = ExecuteBatch(Runtime.ToStr(ps[0].Value), inner);
                    return r;
                }
                var args = ps.Select(p => new Arg { Name = p.Name, Value = p.Value is DBNull ? null : p.Value, Output = p.IsOutput }).ToList();
                outc.ReturnStatus = CallProc(n, args, f);
                foreach (var a in args.Where(a => a.Output))
                    outc.Outputs.Add(new SqlParam { Name = a.Name, SqlType = ps.First(p => p.Name == a.Name).SqlType, Value = a.Value ?? DBNull.Value, IsOutput = true });
            }
            catch (Exception e) when (IsSqlError(e)) { Fail(outc, e); }
            return outc;
        }

        static bool IsSqlError(Exception e) => e is TsqlError || e is PostgresException || e is InvalidCastException || e is FormatException || e is OverflowException;

        void Fail(BatchOutcome outc, Exception e)
        {
            var err = ToError(e);
            outc.Items.Add(new BatchError { Number = err.Number, Severity = err.Severity, Message = err.Message });
            RollbackAll();   // like XACT_ABORT: an error that ends the batch ends its transaction
        }

        static TsqlError ToError(Exception e)
        {
            if (e is TsqlError t) return t;
            if (e is PostgresException p)
            {
                // PostgreSQL error states are mapped to SQL Server error numbers, but any state
                // not listed becomes 50000, the number SQL Server gives a RAISERROR message passed
                // as text, so such errors do not carry the number SQL Server itself would raise.
                int n = p.SqlState switch { "23505" => 2627, "23503" => 547, "23502" => 515, "42P01" => 208, "42703" => 207, "22P02" => 245, "22007" => 241,
                    "22008" => 242, "22012" => 8134, "40P01" => 1205, "42883" => 195, "42P07" => 2714, _ => 50000 };
                string msg = p.SqlState == "42P01" ? "Invalid object name '" + Between(p.MessageText, '"') + "'."
                           : p.SqlState == "42703" ? "Invalid column name '" + Between(p.MessageText, '"') + "'."
                           : p.SqlState == "23502" ? "Cannot insert the value NULL into column '" + p.ColumnName + "', table '" + p.TableName + "'; column does not allow nulls. INSERT fails."
                           : p.MessageText;
                return new TsqlError(msg, n);
            }
            // Every cast, format or overflow failure comes out as 245 with the .NET message,
            // whereas SQL Server reports some of these under other numbers and texts, such as 8115
            // for an arithmetic overflow.
            return new TsqlError(e.Message, 245);
        }

        static string Between(string s, char q) { int a = s.IndexOf(q), b = s.IndexOf(q, a + 1); return a >= 0 && b > a ? s.Substring(a + 1, b - a - 1) : s; }

        void RollbackAll()
        {
            if (_tx != null) { try { _tx.Rollback(); } catch { } _tx.Dispose(); }
            _tx = null; _tranCount = 0; _saves = 0;
        }

        static List<Stmt> Parse(string sql, int line) => Parsed.GetOrAdd(sql, s => Parser.Parse(s, line));

        // ---------- statements ----------
        Flow RunList(IEnumerable<Stmt> list, Frame f)
        {
            foreach (var s in list)
            {
                var fl = Run(s, f);
                if (fl != Flow.Next) return fl;
            }
            return Flow.Next;
        }

        Flow Run(Stmt s, Frame f)
        {
            switch (s)
            {
                case BlockStmt b: return RunList(b.Body, f);
                case SqlStmt q: RunSql(q, f); return Flow.Next;
                case DeclareStmt d:
                    foreach (var it in d.Items)
                    {
                        if (it.TableDef != null) { DeclareTable(f, it); continue; }
                        Runtime_TypeOf(it.Type, out string t, out int len);
                        f.Vars[it.Name] = new Var { Type = t, Len = len };
                        if (it.Init != null) f.Vars[it.Name].Value = Runtime.Coerce(Eval(it.Init, f), t, len);
                    }
                    return Flow.Next;
                case SetStmt st:
                {
                    var v = Lookup(f, st.Name);
                    object val;
                    if (st.Op == "=") val = Eval(st.Expr, f);
                    else val = Scalar(Render(Translator.M + st.Name.ToLowerInvariant() + Translator.M + " " + st.Op[0] + " (" + ExprSql(st.Expr) + ")", f));
                    v.Value = Runtime.Coerce(val, v.Type, v.Len);
                    _rowCount = 1;
                    return Flow.Next;
                }
                case SetOptStmt o: SetOption(o, f); return Flow.Next;
                case IfStmt i:
                    if (Cond(i.Cond, f)) return Run(i.Then, f);
                    return i.Else != null ? Run(i.Else, f) : Flow.Next;
                case TryStmt tr: return RunTry(tr, f);
                case TranStmt t: Tran(t.Op); return Flow.Next;
                case ExecStmt e: RunExec(e, f); return Flow.Next;
                case ReturnStmt r:
                    f.Return = r.Expr == null ? 0 : (int)Runtime.Coerce(Eval(r.Expr, f), "int", 0);
                    return Flow.Return;
                case RoutineStmt rs: CreateRoutine(rs); return Flow.Next;
            }
            throw new TsqlError("Unsupported statement.");
        }

        static void Runtime_TypeOf(List<Token> type, out string t, out int len)
        {
            Translator.PgType(type, false, out t, out len);
            if (t == "integer") t = "int";
            if (Runtime.IsString(t) && t != "xml" && len == -1 && !type.Any(x => x.Is("MAX"))) len = t == "sysname" ? 128 : 1;
        }

        void Declare(Frame f, string name, string sqlType, object value)
        {
            string t = (sqlType ?? "nvarchar").ToLowerInvariant();
            int paren = t.IndexOf('(');
            if (paren > 0) t = t.Substring(0, paren).Trim();
            f.Vars[name] = new Var { Type = t, Value = Runtime.Coerce(value is DBNull ? null : value, t, 0) };
        }

        void DeclareTable(Frame f, DeclItem it)
        {
            string name = it.Name.ToLowerInvariant() + "#" + f.Depth;
            var toks = Lexer.Lex("CREATE TABLE #x (").Take(3).ToList();
            toks[2] = new Token { Kind = TK.QIdent, Text = name };
            toks.Add(new Token { Kind = TK.Op, Text = "(" });
            toks.AddRange(it.TableDef);
            toks.Add(new Token { Kind = TK.Op, Text = ")" });
            var tr = Translator.Statement(toks);
            Sql("DROP TABLE IF EXISTS pg_temp." + Translator.Quote(name) + "; " + tr.Sql.Replace("CREATE TABLE", "CREATE TEMP TABLE"));
            foreach (var p in tr.Post) Sql(p);
            f.Vars[it.Name] = new Var { Type = "table", Table = name };
            f.Tables.Add(name);
        }

        void DropTables(Frame f)
        {
            foreach (var t in f.Tables) { try { Sql("DROP TABLE IF EXISTS pg_temp." + Translator.Quote(t)); } catch { } }
            f.Tables.Clear();
        }

        Var Lookup(Frame f, string name)
        {
            if (f.Vars.TryGetValue(name, out var v)) return v;
            throw new TsqlError("Must declare the scalar variable \"" + name + "\".", 137);
        }

        void SetOption(SetOptStmt o, Frame f)
        {
            if (o.Words.Count == 0) return;
            string w = o.Words[0].Text.ToUpperInvariant();
            bool on = o.Words.Last().Is("ON");
            if (w == "NOCOUNT") _noCount = on;
            else if (w == "IDENTITY_INSERT" && !on)
            {
                string table = o.Words[o.Words.Count - 2].Text;
                string col = IdentityCol(table);
                if (col != null) ResyncIdentity(table, col);
            }
        }

        void Tran(string op)
        {
            switch (op)
            {
                case "BEGIN":
                    if (_tranCount++ == 0) _tx = _c.BeginTransaction();
                    break;
                case "COMMIT":
                    if (_tranCount == 0) throw new TsqlError("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3902);
                    if (--_tranCount == 0) { _tx.Commit(); _tx.Dispose(); _tx = null; _saves = 0; }
                    break;
                case "ROLLBACK":
                    if (_tranCount == 0) throw new TsqlError("The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3903);
                    RollbackAll();
                    break;
            }
        }

        Flow RunTry(TryStmt t, Frame f)
        {
            string save = null;
            // Unlike SQL Server, where work done inside TRY before the error stays in the open
            // transaction, this rolls back to a savepoint and undoes it; PostgreSQL also leaves a
            // transaction unusable after an error until such a rollback is done, so without the
            // savepoint the CATCH block could not run statements.
            if (_tx != null) { save = "tsql_try" + (++_saves); _tx.Save(save); }
            try
            {
                var fl = Run(t.Try, f);
                if (save != null && _tx != null) { try { _tx.Release(save); } catch { } }
                return fl;
            }
            catch (Exception e) when (IsSqlError(e))
            {
                if (save != null && _tx != null) { try { _tx.Rollback(save); } catch { } }
                var prev = _caught;
                _caught = ToError(e);
                try { return Run(t.Catch, f); }
                finally { _caught = prev; }
            }
        }

        // ---------- expressions ----------
        string ExprSql(List<Token> expr) => ExprCache.GetValue(expr, e => Translator.Expr(e));

        object Eval(List<Token> expr, Frame f)
        {
            if (expr.Count == 1)
            {
                var t = expr[0];
                if (t.Kind == TK.Str) return t.Text;
                if (t.Kind == TK.Num && !t.Text.Contains("e") && !t.Text.Contains("E"))
                    return t.Text.Contains(".") ? (object)decimal.Parse(t.Text, CultureInfo.InvariantCulture) : long.TryParse(t.Text, out long l) && l <= int.MaxValue ? (object)(int)l : decimal.Parse(t.Text, CultureInfo.InvariantCulture);
                if (t.Is("NULL")) return null;
                if (t.Kind == TK.Var && !t.Text.StartsWith("@@")) return Lookup(f, t.Text).Value;
            }
            return Scalar(Render(ExprSql(expr), f));
        }

        bool Cond(List<Token> cond, Frame f) => Scalar(Render("CASE WHEN " + ExprSql(cond) + " THEN 1 ELSE 0 END", f)) is int i && i == 1;

        object Scalar(string expr)
        {
            using (var cmd = new NpgsqlCommand("SELECT " + expr, _c))
            {
                var v = cmd.ExecuteScalar();
                return v is DBNull ? null : v;
            }
        }

        void Sql(string sql)
        {
            using (var cmd = new NpgsqlCommand(sql, _c)) cmd.ExecuteNonQuery();
        }

        /// <summary>Fills in the variable markers of translated SQL.</summary>
        string Render(string sql, Frame f)
        {
            if (sql.IndexOf(Translator.M) < 0) return sql;
            var parts = sql.Split(Translator.M);
            var sb = new StringBuilder(parts[0]);
            for (int i = 1; i < parts.Length; i += 2)
            {
                sb.Append(Value(parts[i], f));
                if (i + 1 < parts.Length) sb.Append(parts[i + 1]);
            }
            return sb.ToString();
        }

        string Value(string name, Frame f)
        {
            switch (name)
            {
                case "@@rowcount": return _rowCount.ToString(CultureInfo.InvariantCulture);
                case "@@scope_identity": return Runtime.Literal(f.ScopeIdentity, "numeric");
                case "@@error_message": return Runtime.Literal(_caught?.Message, "nvarchar");
            }
            var v = Lookup(f, name);
            return v.Table != null ? "pg_temp." + Translator.Quote(v.Table) : Runtime.Literal(v.Value, v.Type);
        }

        // ---------- translated statements ----------
        void RunSql(SqlStmt q, Frame f)
        {
            try { RunTranslated(q, f); }
            catch (PostgresException e) when (Log(e, q)) { }
        }

        // the stand-in's error log (stderr): PostgreSQL's message and the statement as translated
        bool Log(PostgresException e, SqlStmt q)
        {
            Console.Error.WriteLine("error: " + e.MessageText + "\n  t-sql: " + string.Join(" ", q.Toks.Select(t => t.Text)) + "\n  pg:    " + q.Tr?.Sql);
            return false;
        }

        void RunTranslated(SqlStmt q, Frame f)
        {
            var t0 = q.Toks[0];
            if ((t0.Is("DROP")) && q.Toks.Count > 1 && (q.Toks[1].Is("PROC") || q.Toks[1].Is("PROCEDURE") || q.Toks[1].Is("FUNCTION")))
            { DropRoutine(q.Toks); return; }
            var tr = q.Tr ?? (q.Tr = Translator.Statement(q.Toks));
            string sql = Render(tr.Sql, f);
            string ident = tr.Kind == "dml" && tr.InsertTable != null ? IdentityCol(tr.InsertTable) : null;
            if (ident != null) sql += " RETURNING " + Translator.Quote(ident);
            if (tr.Kind == "ddl")
            {
                Sql(sql);
                foreach (var p in tr.Post) Sql(Render(p, f));
                _identCols.Clear();
                if (tr.CreatedTable != null) RegisterNames(tr.Names);
                return;
            }
            if (_names == null) LoadNames();   // not while the reader below is open
            using (var cmd = new NpgsqlCommand(sql, _c))
            using (var r = cmd.ExecuteReader())
            {
                if (tr.Kind == "query")
                {
                    var rs = Read(r, tr);
                    _rowCount = rs.Rows.Count;
                    f.Items.Add(rs);
                    return;
                }
                object[] last = null;
                long n = 0;
                while (r.FieldCount > 0 && r.Read())
                {
                    n++;
                    last = new object[r.FieldCount];
                    r.GetValues(last);
                    if (tr.Kind == "assign" && tr.AggAssign.Count == 0 && tr.Assign.Count == last.Length && !t0.Is("UPDATE")) continue;
                }
                r.Close();
                long affected = r.RecordsAffected >= 0 ? r.RecordsAffected : n;
                if (tr.Kind == "assign")
                {
                    if (last != null)
                        for (int i = 0; i < tr.Assign.Count; i++)
                        {
                            if (tr.Assign[i] == "") continue;
                            var v = Lookup(f, tr.Assign[i]);
                            object val = last[i] is DBNull ? null : last[i];
                            if (tr.AggAssign.Contains(i))
                            {
                                if (val == null) continue;
                                string sep = last[i + 1] as string ?? "";
                                val = v.Value == null ? val : Runtime.ToStr(v.Value) + sep + val;
                            }
                            v.Value = Runtime.Coerce(val, v.Type, v.Len);
                        }
                    _rowCount = t0.Is("UPDATE") ? affected : n;
                    if (t0.Is("UPDATE")) f.Items.Add(new RowCount { Count = _noCount ? -1 : affected });
                    return;
                }
                if (ident != null && last != null && !(last[0] is DBNull))
                {
                    f.ScopeIdentity = System.Convert.ToDecimal(last[0], CultureInfo.InvariantCulture);
                    if (tr.InsertCols != null && tr.InsertCols.Contains(ident)) ResyncIdentity(tr.InsertTable, ident);
                }
                _rowCount = affected;
                f.Items.Add(new RowCount { Count = _noCount ? -1 : affected });
            }
        }

        ResultSet Read(NpgsqlDataReader r, Translation tr)
        {
            var rs = new ResultSet();
            for (int i = 0; i < r.FieldCount; i++)
            {
                var clr = r.GetFieldType(i);
                // Columns whose CLR type is TimeSpan or DateTimeOffset, or any type other than
                // primitives, string, decimal, DateTime, Guid and byte[], are reported and read as
                // strings here, whereas SqlClient gives TimeSpan for time and DateTimeOffset for
                // datetimeoffset.
                if (clr == typeof(TimeSpan) || clr == typeof(DateTimeOffset) || !(clr.IsPrimitive || clr == typeof(string) || clr == typeof(decimal) || clr == typeof(DateTime) || clr == typeof(Guid) || clr == typeof(byte[])))
                    clr = typeof(string);
                rs.Columns.Add(new ResultColumn { Name = ColumnName(r.GetName(i), tr), ClrType = clr });
            }
            while (r.Read())
            {
                var row = new object[r.FieldCount];
                for (int i = 0; i < row.Length; i++)
                {
                    object v = r.IsDBNull(i) ? DBNull.Value : r.GetValue(i);
                    if (v is TimeOnly t) v = t.ToTimeSpan();   // a time reads as SqlClient's TimeSpan does: "09:00:00"
                    if (rs.Columns[i].ClrType == typeof(string) && !(v is string) && !(v is DBNull)) v = System.Convert.ToString(v, CultureInfo.InvariantCulture);
                    row[i] = v;
                }
                rs.Rows.Add(row);
            }
            return rs;
        }

        string ColumnName(string pg, Translation tr)
        {
            if (pg == "?column?") return "";
            if (tr.Names.TryGetValue(pg, out var n)) return n;
            if (_names == null) LoadNames();
            return _names.TryGetValue(pg, out n) ? n : pg;
        }

        void LoadNames()
        {
            _names = new Dictionary<string, string>();
            using (var cmd = new NpgsqlCommand("SELECT lname, orig FROM __tsql_names", _c))
            using (var r = cmd.ExecuteReader())
                while (r.Read()) _names[r.GetString(0)] = r.GetString(1);
        }

        /// <summary>Keeps the spelling of new names; a routine's own result columns (replace) win over earlier ones.</summary>
        void RegisterNames(Dictionary<string, string> names, bool replace = false)
        {
            if (names.Count == 0) return;
            if (_names == null) LoadNames();
            var sb = new StringBuilder("INSERT INTO __tsql_names VALUES ");
            sb.Append(string.Join(", ", names.Select(kv => "(" + Translator.Lit(kv.Key) + ", " + Translator.Lit(kv.Value) + ")")));
            Sql(sb + (replace ? " ON CONFLICT (lname) DO UPDATE SET orig = EXCLUDED.orig" : " ON CONFLICT (lname) DO NOTHING"));
            foreach (var kv in names) if (replace || !_names.ContainsKey(kv.Key)) _names[kv.Key] = kv.Value;
        }

        string IdentityCol(string table)
        {
            table = table.ToLowerInvariant();
            if (_identCols.TryGetValue(table, out var col)) return col;
            using (var cmd = new NpgsqlCommand("SELECT attname::text FROM pg_attribute WHERE attrelid = to_regclass(@t) AND attidentity <> '' AND attnum > 0", _c))
            {
                cmd.Parameters.AddWithValue("t", Translator.Quote(table));
                col = cmd.ExecuteScalar() as string;
            }
            _identCols[table] = col;
            return col;
        }

        void ResyncIdentity(string table, string col)
        {
            string t = Translator.Quote(table.ToLowerInvariant()), c = Translator.Quote(col);
            string seq = (string)Scalar("pg_get_serial_sequence(" + Translator.Lit(t) + ", " + Translator.Lit(col.ToLowerInvariant()) + ")");
            // as SQL Server's, the identity only goes up: past the largest value in the table and the last one handed out
            Sql("SELECT setval(" + Translator.Lit(seq) + ", greatest(coalesce(max(" + c + "), 0), (SELECT CASE WHEN is_called THEN last_value ELSE last_value - 1 END FROM " + seq + ")) + 1, false) FROM " + t);
        }

        // ---------- EXEC ----------
        sealed class Arg { public string Name; public object Value; public bool Output, IsDefault; public Var Target; }

        void RunExec(ExecStmt e, Frame f)
        {
            if (e.Dynamic != null)
            {
                string text = Runtime.ToStr(Eval(e.Dynamic, f));
                var df = new Frame { Items = f.Items, Depth = f.Depth + 1, ScopeIdentity = null };
                try { RunList(Parse(text, 1), df); } finally { DropTables(df); }
                return;
            }
            var args = e.Args.Select(a => ArgOf(a, f)).ToList();
            int rc;
            if (e.Proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)) rc = ExecSql(args, f);
            else rc = CallProc(e.Proc, args, f);
            foreach (var a in args.Where(a => a.Output && a.Target != null)) a.Target.Value = Runtime.Coerce(a.Value, a.Target.Type, a.Target.Len);
            if (e.RetVar != null) Lookup(f, e.RetVar).Value = rc;
        }

        Arg ArgOf(ExecArg a, Frame f)
        {
            var r = new Arg { Name = a.Name, Output = a.Output };
            var t = a.Expr[0];
            if (a.Expr.Count == 1 && t.Is("DEFAULT")) r.IsDefault = true;
            else if (a.Expr.Count == 1 && t.Kind == TK.Word && !t.Is("NULL")) r.Value = t.Text;   // EXEC p True, abc
            else if (a.Expr.Count == 1 && t.Kind == TK.QIdent) r.Value = t.Text;
            else
            {
                if (t.Kind == TK.Var && !t.Text.StartsWith("@@")) r.Target = Lookup(f, t.Text);
                r.Value = Eval(a.Expr, f);
            }
            return r;
        }

        int ExecSql(List<Arg> args, Frame f)
        {
            string text = Runtime.ToStr(args[0].Value);
            var df = new Frame { Items = f.Items, Depth = f.Depth + 1 };
            var decls = new List<(string name, bool output)>();
            if (args.Count > 1 && args[1].Value != null)
            {
                var toks = Lexer.Lex(Runtime.ToStr(args[1].Value));
                for (int i = 0; i < toks.Count; i++)
                {
                    if (toks[i].Kind != TK.Var) continue;
                    int j = i + 1, d = 0;
                    while (j < toks.Count && !(d == 0 && (toks[j].IsOp(",") || toks[j].Is("OUTPUT") || toks[j].Is("OUT") || toks[j].IsOp("="))))
                    { if (toks[j].IsOp("(")) d++; if (toks[j].IsOp(")")) d--; j++; }
                    Runtime_TypeOf(toks.GetRange(i + 1, j - i - 1), out string t, out int len);
                    df.Vars[toks[i].Text] = new Var { Type = t, Len = len };
                    decls.Add((toks[i].Text, j < toks.Count && (toks[j].Is("OUTPUT") || toks[j].Is("OUT"))));
                    i = j;
                }
            }
            var bound = new List<(Arg a, string name)>();
            for (int k = 2; k < args.Count; k++)
            {
                string name = args[k].Name ?? (k - 2 < decls.Count ? decls[k - 2].name : null);
                if (name == null || !df.Vars.TryGetValue(name, out var v)) throw new TsqlError("Parameter " + name + " was not declared.", 8145);
                v.Value = Runtime.Coerce(args[k].Value, v.Type, v.Len);
                bound.Add((args[k], name));
            }
            try { RunList(Parse(text, 1), df); } finally { DropTables(df); }
            foreach (var (a, name) in bound.Where(b => b.a.Output)) a.Value = df.Vars[name].Value;
            return 0;
        }
    }
}
