// Part of the SQL Server stand-in (T-SQL on PostgreSQL): rewrites one T-SQL statement or expression
// into PostgreSQL by walking its tokens (no full parser). Variables become markers (\u0001@name\u0001)
// that the interpreter fills in with literals when it runs the statement.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn.TSql
{
    public sealed class Translation
    {
        public string Sql;
        public string Kind = "dml";          // query (result set) | dml (rows affected) | assign | ddl
        public List<string> Assign = new List<string>();   // SELECT/UPDATE variable targets, in column order
        public HashSet<int> AggAssign = new HashSet<int>(); // Assign indexes that append string_agg (next column: separator)
        public string InsertTable;           // INSERT target (identity capture, SCOPE_IDENTITY)
        public List<string> InsertCols;
        public string CreatedTable;          // CREATE TABLE / ALTER TABLE target
        public List<string> Post = new List<string>();     // statements to run after (triggers, names)
        public Dictionary<string, string> Names = new Dictionary<string, string>();   // lower -> spelling
    }

    public sealed class Translator
    {
        internal const char M = '\u0001';
        static readonly HashSet<string> Kw = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "SELECT","FROM","WHERE","AND","OR","NOT","NULL","IS","IN","EXISTS","BETWEEN","JOIN","INNER","LEFT","RIGHT","OUTER",
            "FULL","CROSS","ON","AS","ORDER","BY","GROUP","HAVING","UNION","ALL","DISTINCT","CASE","WHEN","THEN","ELSE","END",
            "INSERT","INTO","VALUES","UPDATE","SET","DELETE","DESC","ASC","OVER","PARTITION","ESCAPE","DEFAULT","EXCEPT",
            "INTERSECT","ANY","SOME","LIKE","UNBOUNDED","PRECEDING","FOLLOWING","TABLE","WITH","TOP","APPLY","COLLATE",
            "OUTPUT","OPTION","FOR","PRIMARY","KEY","REFERENCES","CONSTRAINT","UNIQUE","CHECK","FOREIGN","IDENTITY" };
        static readonly HashSet<string> ClauseKw = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "INTO","FROM","WHERE","GROUP","HAVING","ORDER","FOR","OPTION","UNION","EXCEPT","INTERSECT" };

        readonly List<Token> T;
        readonly StringBuilder o = new StringBuilder();
        readonly Translation tr;
        readonly Func<string, string> fnVar;   // function bodies: variable -> PL/pgSQL name (null: interpreter markers)

        Translator(List<Token> toks, Translation t, Func<string, string> fnVar) { T = toks; tr = t; this.fnVar = fnVar; }

        // ---------- entry points ----------
        public static Translation Statement(List<Token> toks)
        {
            var tr = new Translation();
            var x = new Translator(toks, tr, null);
            x.Stmt(0, toks.Count);
            tr.Sql = x.o.ToString().Trim();
            return tr;
        }

        public static string Expr(List<Token> toks, Translation tr = null, Func<string, string> fnVar = null)
        {
            var x = new Translator(toks, tr ?? new Translation(), fnVar);
            x.Emit(0, toks.Count);
            return x.o.ToString().Trim();
        }

        /// <summary>A SELECT (e.g. an inline function body) as a result-producing query.</summary>
        public static string Query(List<Token> toks, Translation tr, Func<string, string> fnVar = null)
        {
            var x = new Translator(toks, tr, fnVar);
            x.Stmt(0, toks.Count);
            return x.o.ToString().Trim();
        }

        // ---------- output helpers ----------
        void W(string s) { if (o.Length > 0 && o[o.Length - 1] != ' ' && o[o.Length - 1] != '(') o.Append(' '); o.Append(s); }
        public static string Lit(string s) => "'" + s.Replace("'", "''") + "'";
        string Ident(string name)
        {
            string l = name.ToLowerInvariant();
            if (!tr.Names.ContainsKey(l)) tr.Names[l] = name;
            return "\"" + l.Replace("\"", "\"\"") + "\"";
        }
        /// <summary>A result column's alias: the column takes the alias's own spelling, as in SQL Server.</summary>
        string Alias(string name)
        {
            tr.Names[name.ToLowerInvariant()] = name;
            return Ident(name);
        }
        public static string Quote(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
        string VarRef(string name)
        {
            string l = name.ToLowerInvariant();
            if (fnVar != null && !l.StartsWith("@@")) return fnVar(l);
            return M + l + M;
        }

        int Close(int open)
        {
            int d = 0;
            for (int i = open; i < T.Count; i++)
            {
                if (T[i].IsOp("(")) d++;
                else if (T[i].IsOp(")") && --d == 0) return i;
            }
            throw new TsqlError("Incorrect syntax: missing ')'.", 102);
        }
        /// <summary>First index in [a,b) at paren depth 0 matching pred, or b.</summary>
        int Find(int a, int b, Func<Token, bool> pred)
        {
            int d = 0;
            for (int i = a; i < b; i++)
            {
                if (T[i].IsOp("(")) d++;
                else if (T[i].IsOp(")")) d--;
                else if (d == 0 && pred(T[i])) return i;
            }
            return b;
        }
        List<(int a, int b)> Split(int a, int b)
        {
            var r = new List<(int, int)>();
            int d = 0, st = a;
            for (int i = a; i < b; i++)
            {
                if (T[i].IsOp("(")) d++;
                else if (T[i].IsOp(")")) d--;
                else if (d == 0 && T[i].IsOp(",")) { r.Add((st, i)); st = i + 1; }
            }
            if (b > st) r.Add((st, b));
            return r;
        }
        bool IsAlias(Token t) => (t.Kind == TK.Word && !Kw.Contains(t.Text)) || t.Kind == TK.QIdent;
        string Sub(int a, int b) { var x = new Translator(T, tr, fnVar); x.Emit(a, b); return x.o.ToString().Trim(); }
        // A value written to a column: a bare '' goes as text, so that an int column takes it as 0 (the text-to-int cast), as T-SQL does.
        string Value(int a, int b) => b == a + 1 && T[a].Kind == TK.Str && T[a].Text == "" ? "''::text" : Sub(a, b);

        // ---------- statements ----------
        void Stmt(int a, int b)
        {
            var t = T[a];
            switch (t.Up)
            {
                case "SELECT": Select(a, b); break;
                case "WITH":
                {
                    // WITH cte [(cols)] AS (query) [, ...] main
                    int i = a + 1;
                    W("WITH RECURSIVE");
                    while (true)
                    {
                        W(Ident(T[i].Text)); i++;
                        if (T[i].IsOp("(")) { int c = Close(i); W("(" + string.Join(", ", Split(i + 1, c).Select(r => Ident(T[r.a].Text))) + ")"); i = c + 1; }
                        if (!T[i].Is("AS")) throw new TsqlError("Incorrect syntax near 'WITH'.", 102);
                        int cl = Close(i + 1);
                        W("AS ("); SubQuery(i + 2, cl); W(")");
                        i = cl + 1;
                        if (i < b && T[i].IsOp(",")) { W(","); i++; continue; }
                        break;
                    }
                    Stmt(i, b);
                    break;
                }
                case "INSERT": Insert(a, b); break;
                case "UPDATE": Update(a, b); break;
                case "DELETE": Delete(a, b); break;
                case "TRUNCATE": W("TRUNCATE TABLE"); Emit(a + (T[a + 1].Is("TABLE") ? 2 : 1), b); W("RESTART IDENTITY"); tr.Kind = "ddl"; break;
                case "CREATE": Create(a, b); break;
                case "DROP": Drop(a, b); break;
                case "ALTER": AlterTable(a, b); break;
                default: throw new TsqlError("The stand-in does not support the statement '" + t.Text + "'.", 102);
            }
        }

        void Select(int a, int b)
        {
            // SELECT @v = ... assigns; SELECT ... INTO creates a table; otherwise a result set
            int i = a + 1;
            if (T[i].Is("DISTINCT") || T[i].Is("ALL")) i++;
            if (T[i].Is("TOP")) i += T[i + 1].IsOp("(") ? Close(i + 1) - i + 1 : 2;
            bool assign = T[i].Kind == TK.Var && i + 1 < b && T[i + 1].IsOp("=");
            int into = Find(a, b, x => x.Is("INTO") || x.Is("FROM"));
            tr.Kind = assign ? "assign" : (into < b && T[into].Is("INTO")) ? "dml" : "query";
            Query(a, b, !assign, assign);
        }

        void SubQuery(int a, int b) => Query(a, b, false, false);

        /// <summary>A query expression: SELECT specs joined by UNION/EXCEPT/INTERSECT.</summary>
        void Query(int a, int b, bool nameCols, bool assign)
        {
            var specs = new List<(int a, int b)>();
            int st = a, d = 0;
            for (int i = a; i < b; i++)
            {
                if (T[i].IsOp("(")) d++;
                else if (T[i].IsOp(")")) d--;
                else if (d == 0 && (T[i].Is("UNION") || T[i].Is("EXCEPT") || T[i].Is("INTERSECT")))
                {
                    specs.Add((st, i));
                    int k = i + 1;
                    if (T[k].Is("ALL")) k++;
                    specs.Add((i, k));   // the operator itself
                    st = k;
                }
            }
            specs.Add((st, b));
            for (int s = 0; s < specs.Count; s++)
            {
                var (x, y) = specs[s];
                if (s % 2 == 1) { Emit(x, y); continue; }
                if (T[x].IsOp("(")) { Emit(x, y); continue; }
                Spec(x, y, nameCols && s == 0, assign && s == 0, specs.Count > 1);
            }
        }

        void Spec(int a, int b, bool nameCols, bool assign, bool inUnion)
        {
            int i = a + 1;
            string distinct = null;
            if (T[i].Is("DISTINCT") || T[i].Is("ALL")) { distinct = T[i].Up; i++; }
            string limit = null;
            if (T[i].Is("TOP"))
            {
                if (T[i + 1].IsOp("(")) { int c = Close(i + 1); limit = Sub(i + 2, c); i = c + 1; }
                else { limit = Sub(i + 1, i + 2); i += 2; }
                // TOP with PERCENT raises an error in this stub, unlike SQL Server, which returns
                // that percentage of the qualifying rows.
                if (T[i].Is("PERCENT")) throw new TsqlError("TOP ... PERCENT is not supported by the stand-in.");
                // WITH TIES is skipped here, so the LIMIT stops at exactly the given count of
                // rows, while SQL Server also returns any further rows that tie with the last one
                // on the ORDER BY values.
                if (T[i].Is("WITH") && T[i + 1].Is("TIES")) i += 2;
            }
            int listEnd = Find(i, b, x => x.Kind == TK.Word && ClauseKw.Contains(x.Text));
            int forXml = Find(listEnd, b, x => x.Is("FOR"));
            int option = Find(listEnd, b, x => x.Is("OPTION"));
            int tail = Math.Min(forXml, option);
            int orderBy = Find(listEnd, tail, x => x.Is("ORDER"));
            var items = Split(i, listEnd);
            bool wrap = inUnion && limit != null;
            if (wrap) W("(");
            W("SELECT");
            if (distinct == "DISTINCT") W("DISTINCT");
            bool agg = false;
            // The FOR XML branch only joins the first select item into plain text with string_agg.
            // SQL Server's FOR XML PATH('') turns characters such as &, < and > into XML entities
            // in its output, and this stub does not.
            if (forXml < b)
            {
                // (SELECT expr FROM ... [ORDER BY ...] FOR XML PATH('')) -> string_agg
                var (x, y) = items[0];
                int al = AliasStart(x, y);
                W("string_agg((" + Sub(x, al) + ")::text, ''");
                if (orderBy < tail) { W("ORDER BY"); Emit(orderBy + 2, tail); }
                W(")");
                agg = true;
            }
            else
            {
                for (int k = 0; k < items.Count; k++)
                {
                    if (k > 0) W(",");
                    var (x, y) = items[k];
                    if (assign && T[x].Kind == TK.Var && T[x + 1].IsOp("="))
                    {
                        if (AggPattern(x, y, orderBy < tail ? (orderBy + 2, tail) : ((int, int)?)null)) { agg = true; continue; }
                        tr.Assign.Add(T[x].Text.ToLowerInvariant());
                        W("(" + Sub(x + 2, y) + ") AS c" + (tr.Assign.Count - 1));
                        continue;
                    }
                    Item(x, y, nameCols);
                }
            }
            int from = listEnd;
            if (listEnd < b && T[listEnd].Is("INTO"))
            {
                from = Find(listEnd, b, x => x.Kind == TK.Word && ClauseKw.Contains(x.Text) && !x.Is("INTO"));
                W(T[listEnd + 1].Text.StartsWith("#") ? "INTO TEMP" : "INTO");
                Emit(listEnd + 1, from);
            }
            Emit(from, agg && orderBy < tail ? orderBy : tail);
            if (limit != null) W("LIMIT (" + limit + ")");
            if (wrap) W(")");
        }

        /// <summary>@v = COALESCE(@v + sep, '') + rest  (string aggregation through a variable).</summary>
        bool AggPattern(int x, int y, (int a, int b)? orderBy)
        {
            int i = x + 2;
            if (!(T[i].Is("COALESCE") || T[i].Is("ISNULL")) || !T[i + 1].IsOp("(")) return false;
            int c = Close(i + 1);
            if (!(T[i + 2].Kind == TK.Var && T[i + 2].Text.Equals(T[x].Text, StringComparison.OrdinalIgnoreCase) && T[i + 3].IsOp("+"))) return false;
            var args = Split(i + 2, c);
            if (args.Count != 2 || !(c + 1 < y && T[c + 1].IsOp("+"))) return false;
            string sep = Sub(i + 4, args[0].b);
            tr.Assign.Add(T[x].Text.ToLowerInvariant());
            tr.AggAssign.Add(tr.Assign.Count - 1);
            W("string_agg((" + Sub(c + 2, y) + ")::text, " + sep + (orderBy != null ? " ORDER BY " + Sub(orderBy.Value.a, orderBy.Value.b) : "") + ") AS c" + (tr.Assign.Count - 1));
            tr.Assign.Add("");   // the separator column
            W(", (" + sep + ")::text AS c" + (tr.Assign.Count - 1));
            return true;
        }

        /// <summary>Where the alias of a select item starts (y when it has none).</summary>
        int AliasStart(int x, int y)
        {
            if (y - x < 2) return y;
            var last = T[y - 1];
            var prev = T[y - 2];
            if (prev.Is("AS") && (IsAlias(last) || last.Kind == TK.Str)) return y - 2;
            if (!IsAlias(last)) return y;
            if (prev.IsOp(".")) return y;
            if (prev.Kind == TK.Op && !prev.IsOp(")")) return y;
            if (prev.Kind == TK.Word && Kw.Contains(prev.Text) && !prev.Is("END") && !prev.Is("NULL")) return y;
            return y - 1;
        }

        void Item(int x, int y, bool nameCols)
        {
            if (IsAlias(T[x]) && y - x > 2 && T[x + 1].IsOp("="))   // alias = expr
            { W(Sub(x + 2, y)); W("AS " + Alias(T[x].Text)); return; }
            int al = AliasStart(x, y);
            Emit(x, al);
            if (al < y) { W("AS " + Alias(T[y - 1].Text)); return; }
            bool plain = Enumerable.Range(x, y - x).All(k => T[k].IsName || T[k].IsOp(".") || T[k].IsOp("*"));
            if (nameCols && !plain) W("AS \"?column?\"");
        }

        void Insert(int a, int b)
        {
            int i = a + 1;
            if (T[i].Is("INTO")) i++;
            int t0 = i;
            i = NameEnd(i);
            tr.InsertTable = T[i - 1].Kind == TK.Var ? null : T[i - 1].Text.ToLowerInvariant();
            string target = Sub(t0, i);
            if (i < b && T[i].Is("WITH") && T[i + 1].IsOp("(")) i = Close(i + 1) + 1;
            string cols = "";
            if (i < b && T[i].IsOp("("))
            {
                int c = Close(i);
                tr.InsertCols = Split(i + 1, c).Select(r => T[r.b - 1].Text.ToLowerInvariant()).ToList();
                cols = "(" + string.Join(", ", Split(i + 1, c).Select(r => Ident(T[r.b - 1].Text))) + ")";
                i = c + 1;
            }
            string returning = null, outInto = null;
            if (i < b && T[i].Is("OUTPUT"))
            {
                int e = Find(i + 1, b, x => x.Is("INTO") || x.Is("SELECT") || x.Is("VALUES") || x.Is("DEFAULT"));
                returning = Output(i + 1, e);
                i = e;
                if (T[i].Is("INTO"))
                {
                    int e2 = Find(i + 1, b, x => x.Is("SELECT") || x.Is("VALUES") || x.Is("DEFAULT"));
                    outInto = Sub(i + 1, e2);
                    i = e2;
                }
            }
            string body = T[i].Is("SELECT") ? SubQueryText(i, b) : T[i].Is("VALUES")
                ? "VALUES " + string.Join(", ", Split(i + 1, b).Select(r => "(" + string.Join(", ", Split(r.a + 1, r.b - 1).Select(v => Value(v.a, v.b))) + ")"))
                : Sub(i, b);
            string ins = "INSERT INTO " + target + " " + cols + " " + body;
            if (returning == null) W(ins);
            else if (outInto == null) { W(ins + " RETURNING " + returning); tr.Kind = "query"; tr.InsertTable = null; }
            else { W("WITH __o AS (" + ins + " RETURNING " + returning + ") INSERT INTO " + outInto + " SELECT * FROM __o"); tr.InsertTable = null; }
        }

        string SubQueryText(int a, int b) { var x = new Translator(T, tr, fnVar); x.SubQuery(a, b); return x.o.ToString().Trim(); }

        string Output(int a, int b)
        {
            return string.Join(", ", Split(a, b).Select(r =>
            {
                int x = r.a;
                if ((T[x].Is("INSERTED") || T[x].Is("DELETED")) && T[x + 1].IsOp(".")) x += 2;
                return Sub(x, r.b);
            }));
        }

        int NameEnd(int i)
        {
            if (T[i].Kind == TK.Var) return i + 1;
            while (i < T.Count && (T[i].IsName || T[i].IsOp(".")))
            {
                if (T[i].IsName && i + 1 < T.Count && !T[i + 1].IsOp(".")) return i + 1;
                i++;
            }
            return i;
        }

        /// <summary>The table an UPDATE/DELETE target (alias or name) stands for in a FROM clause.</summary>
        (int a, int b, bool found) TargetTable(string target, int from, int end)
        {
            int d = 0;
            for (int k = from + 1; k < end; k++)
            {
                if (T[k].IsOp("(")) d++;
                else if (T[k].IsOp(")")) d--;
                if (d != 0 || !(T[k].IsName || T[k].Kind == TK.Var) || !T[k].Text.Equals(target, StringComparison.OrdinalIgnoreCase)) continue;
                var prev = T[k - 1];
                if (prev.Is("FROM") || prev.Is("JOIN") || prev.IsOp(",") || prev.IsOp(".")) return (k, k + 1, true);
                int j = prev.Is("AS") ? k - 2 : k - 1;
                if (T[j].IsName || T[j].Kind == TK.Var)
                {
                    int s = j;
                    while (s >= 2 && T[s - 1].IsOp(".")) s -= 2;
                    return (s, j + 1, true);
                }
            }
            return (0, 0, false);
        }

        void Update(int a, int b)
        {
            int i = a + 1;
            // UPDATE TOP, and DELETE TOP further down, raise errors in this stub, while SQL Server
            // accepts both and changes at most that many rows.
            if (T[i].Is("TOP")) throw new TsqlError("UPDATE TOP is not supported by the stand-in.");
            int t0 = i;
            i = NameEnd(i);
            string target = T[i - 1].Text;
            int tEnd = i;
            if (T[i].Is("WITH") && T[i + 1].IsOp("(")) i = Close(i + 1) + 1;
            if (!T[i].Is("SET")) throw new TsqlError("Incorrect syntax near '" + T[i].Text + "'.", 102);
            int setEnd = Find(i + 1, b, x => x.Is("FROM") || x.Is("WHERE") || x.Is("OUTPUT") || x.Is("OPTION"));
            var sets = new List<(string col, int a, int b)>();
            var vars = new List<(string v, int a, int b)>();
            foreach (var (x0, y) in Split(i + 1, setEnd))
            {
                int x = x0;
                var vs = new List<string>();
                while (T[x].Kind == TK.Var && T[x + 1].IsOp("=")) { vs.Add(T[x].Text.ToLowerInvariant()); x += 2; }
                int eq = Find(x, y, t => t.Kind == TK.Op && (t.Text == "=" || t.Text == "+=" || t.Text == "-=" || t.Text == "*=" || t.Text == "/="));
                if (eq == y) { foreach (var v in vs) vars.Add((v, x, y)); continue; }   // @v = expr
                string col = Ident(T[eq - 1].Text);
                string op = T[eq].Text;
                if (op != "=") sets.Add((col + "\u0002" + op[0], eq + 1, y)); else sets.Add((col, eq + 1, y));
                foreach (var v in vs) vars.Add((v, eq - 1, eq));
            }
            int outA = -1, outB = -1;
            int k2 = setEnd;
            if (k2 < b && T[k2].Is("OUTPUT")) { outA = k2 + 1; k2 = Find(k2 + 1, b, x => x.Is("FROM") || x.Is("WHERE") || x.Is("OPTION")); outB = k2; }
            int fromA = k2 < b && T[k2].Is("FROM") ? k2 : -1;
            int whereA = Find(k2, b, x => x.Is("WHERE"));
            int end = Find(k2, b, x => x.Is("OPTION"));
            string SetExpr((string col, int a, int b) s, string val, string qual)
            {
                int p = s.col.IndexOf('\u0002');
                return p < 0 ? s.col + " = " + val : s.col.Substring(0, p) + " = " + qual + s.col.Substring(0, p) + " " + s.col[p + 1] + " (" + val + ")";
            }
            var ret = new List<string>();
            if (fromA < 0)
            {
                if (sets.Count == 0) throw new TsqlError("UPDATE that only assigns variables is not supported by the stand-in.");
                W("UPDATE " + Sub(t0, tEnd) + " SET " + string.Join(", ", sets.Select(s => SetExpr(s, Value(s.a, s.b), ""))));
                Emit(whereA, end);
                foreach (var v in vars) { tr.Assign.Add(v.v); ret.Add(Sub(v.a, v.b)); }
            }
            else
            {
                int wEnd = end;
                var (ta, tb, found) = TargetTable(target, fromA, whereA);
                string real = found ? Sub(ta, tb) : Sub(t0, tEnd);
                string alias = T[tEnd - 1].Kind == TK.Var ? Sub(tEnd - 1, tEnd) : Ident(target);
                var sb = new StringBuilder("SELECT " + alias + ".ctid AS __ctid");
                for (int k = 0; k < sets.Count; k++) sb.Append(", (" + Value(sets[k].a, sets[k].b) + ") AS s" + k);
                for (int k = 0; k < vars.Count; k++) sb.Append(", (" + Sub(vars[k].a, vars[k].b) + ") AS v" + k);
                sb.Append(" FROM " + (found ? "" : Sub(t0, tEnd) + ", ") + Sub(fromA + 1, whereA) + " " + Sub(whereA, wEnd));
                W("UPDATE " + real + " AS __u SET " + string.Join(", ", sets.Select((s, k) => SetExpr(s, "__s.s" + k, "__u."))));
                W("FROM (" + sb + ") AS __s WHERE __u.ctid = __s.__ctid");
                for (int k = 0; k < vars.Count; k++) { tr.Assign.Add(vars[k].v); ret.Add("__s.v" + k); }
            }
            if (outA >= 0) { ret.Clear(); tr.Assign.Clear(); W("RETURNING " + Output(outA, outB)); tr.Kind = "query"; }
            else if (ret.Count > 0) { W("RETURNING " + string.Join(", ", ret.Select((r, k) => r + " AS c" + k))); tr.Kind = "assign"; }
        }

        void Delete(int a, int b)
        {
            int i = a + 1;
            if (T[i].Is("TOP")) throw new TsqlError("DELETE TOP is not supported by the stand-in.");
            if (T[i].Is("FROM")) i++;
            int t0 = i;
            i = NameEnd(i);
            string target = T[i - 1].Text;
            int tEnd = i;
            if (i < b && T[i].Is("WITH") && T[i + 1].IsOp("(")) i = Close(i + 1) + 1;
            string ret = null;
            if (i < b && T[i].Is("OUTPUT")) { int e = Find(i + 1, b, x => x.Is("FROM") || x.Is("WHERE")); ret = Output(i + 1, e); i = e; }
            int end = Find(i, b, x => x.Is("OPTION"));
            if (i < b && T[i].Is("FROM"))
            {
                int whereA = Find(i, end, x => x.Is("WHERE"));
                var (ta, tb, found) = TargetTable(target, i, whereA);
                string real = found ? Sub(ta, tb) : Sub(t0, tEnd);
                string alias = T[tEnd - 1].Kind == TK.Var ? Sub(tEnd - 1, tEnd) : Ident(target);
                W("DELETE FROM " + real + " AS __d WHERE __d.ctid IN (SELECT " + alias + ".ctid FROM " + (found ? "" : Sub(t0, tEnd) + ", ") + Sub(i + 1, end) + ")");
            }
            else { W("DELETE FROM " + Sub(t0, tEnd)); Emit(i, end); }
            if (ret != null) { W("RETURNING " + ret); tr.Kind = "query"; }
        }

        // ---------- DDL ----------
        public static string PgType(List<Token> t, bool table, out string tsqlBase, out int len)
        {
            tsqlBase = t[0].Text.ToLowerInvariant();
            len = -1;
            var args = t.Where(x => x.Kind == TK.Num || x.Is("MAX")).Select(x => x.Is("MAX") ? -1 : int.Parse(x.Text.Split('.')[0], CultureInfo.InvariantCulture)).ToList();
            if (args.Count > 0) len = args[0];
            switch (tsqlBase)
            {
                case "int": case "integer": return "integer";
                case "bigint": return "bigint";
                // tinyint becomes smallint, so negative values and values above 255 are accepted
                // here, unlike SQL Server, where tinyint holds only 0 to 255.
                case "smallint": case "tinyint": return "smallint";
                case "bit": return "boolean";
                case "decimal": case "numeric": return args.Count == 0 ? "numeric(18,0)" : "numeric(" + args[0] + "," + (args.Count > 1 ? args[1] : 0) + ")";
                case "money": return "numeric(19,4)";
                case "smallmoney": return "numeric(10,4)";
                // float becomes double precision whatever its argument, while SQL Server stores
                // float(1) through float(24) as real, with about seven significant digits.
                case "float": return "double precision";
                case "real": return "real";
                // datetime and smalldatetime both become timestamp(3). SQL Server rounds datetime
                // to steps of .000, .003 or .007 seconds and smalldatetime to the whole minute,
                // and neither rounding happens here.
                case "datetime": case "smalldatetime": return "timestamp(3)";
                case "datetime2": return "timestamp";
                case "date": return "date";
                case "time": return "time";
                case "datetimeoffset": return "timestamptz";
                case "char": case "nchar": case "varchar": case "nvarchar": case "text": case "ntext": case "sysname": case "xml": case "sql_variant":
                    // For table columns the length argument is dropped, so a varchar(10) column
                    // takes longer values and char(n) is not padded with spaces. SQL Server pads
                    // char values and rejects an overlong value with a truncation error.
                    return table ? "citext" : "text";
                case "uniqueidentifier": return "uuid";
                case "binary": case "varbinary": case "image": return "bytea";
                // rowversion and timestamp columns hold bigint numbers here, where SQL Server
                // gives binary(8) values.
                case "rowversion": case "timestamp": return "bigint";
                default: throw new TsqlError("Column, parameter, or variable: Cannot find data type " + t[0].Text + ".", 2715);
            }
        }

        void Create(int a, int b)
        {
            tr.Kind = "ddl";
            int i = a + 1;
            bool unique = false;
            while (T[i].Is("UNIQUE") || T[i].Is("CLUSTERED") || T[i].Is("NONCLUSTERED")) { if (T[i].Is("UNIQUE")) unique = true; i++; }
            if (T[i].Is("INDEX"))
            {
                string name = Ident(T[i + 1].Text);
                int on = i + 2;
                int tEnd = NameEnd(on + 1);
                int c = Close(tEnd);
                var cols = Split(tEnd + 1, c).Select(r => Sub(r.a, r.b));
                W("CREATE " + (unique ? "UNIQUE " : "") + "INDEX " + name + " ON " + Sub(on + 1, tEnd) + " (" + string.Join(", ", cols) + ")");
                int k = c + 1;
                if (k < b && T[k].Is("INCLUDE")) { int c2 = Close(k + 1); W("INCLUDE (" + Sub(k + 2, c2) + ")"); k = c2 + 1; }
                if (k < b && T[k].Is("WHERE")) { int e = Find(k, b, x => x.Is("WITH") || x.Is("ON")); Emit(k, e); }
                return;
            }
            if (!T[i].Is("TABLE")) throw new TsqlError("The stand-in does not support CREATE " + T[i].Text + ".", 102);
            int n0 = i + 1, n1 = NameEnd(n0);
            string tname = T[n1 - 1].Text;
            bool temp = T[n1 - 1].Kind == TK.Var || tname.StartsWith("#");
            string tq = Sub(n0, n1);
            tr.CreatedTable = T[n1 - 1].Kind == TK.Var ? null : tname.ToLowerInvariant();
            int close = Close(n1);
            var parts = new List<string>();
            foreach (var (x, y) in Split(n1 + 1, close))
            {
                if (T[x].Is("CONSTRAINT") || T[x].Is("PRIMARY") || T[x].Is("UNIQUE") || T[x].Is("FOREIGN") || T[x].Is("CHECK"))
                    parts.Add(Constraint(x, y));
                else if (T[x].Is("INDEX"))
                {
                    int op = Find(x, y, t => t.IsOp("("));
                    tr.Post.Add("CREATE INDEX " + Ident(T[x + 1].Text) + " ON " + tq + " (" + string.Join(", ", Split(op + 1, Close(op)).Select(r => Ident(T[r.a].Text))) + ")");
                }
                else parts.Add(Column(x, y, tq));
            }
            W("CREATE " + (temp ? "TEMP " : "") + "TABLE " + tq + " (" + string.Join(", ", parts) + ")");
        }

        string Constraint(int x, int y)
        {
            var sb = new StringBuilder();
            int i = x;
            if (T[i].Is("CONSTRAINT")) { sb.Append("CONSTRAINT " + Ident(T[i + 1].Text) + " "); i += 2; }
            if (T[i].Is("PRIMARY") || T[i].Is("UNIQUE"))
            {
                sb.Append(T[i].Is("PRIMARY") ? "PRIMARY KEY" : "UNIQUE");
                int op = Find(i, y, t => t.IsOp("("));
                int c = Close(op);
                sb.Append(" (" + string.Join(", ", Split(op + 1, c).Select(r => Ident(T[r.a].Text))) + ")");
                return sb.ToString();
            }
            if (T[i].Is("FOREIGN"))
            {
                int refs = Find(i, y, t => t.Is("REFERENCES"));
                int op = Find(i, refs, t => t.IsOp("("));
                sb.Append("FOREIGN KEY (" + string.Join(", ", Split(op + 1, Close(op)).Select(r => Ident(T[r.a].Text))) + ") ");
                sb.Append(References(refs, y));
                return sb.ToString();
            }
            if (T[i].Is("CHECK")) { sb.Append("CHECK " + Sub(i + 1, y)); return sb.ToString(); }
            throw new TsqlError("The stand-in does not support this constraint.", 102);
        }

        string References(int i, int y)
        {
            int tEnd = NameEnd(i + 1);
            string s = "REFERENCES " + Sub(i + 1, tEnd);
            if (tEnd < y && T[tEnd].IsOp("(")) { int c = Close(tEnd); s += " (" + string.Join(", ", Split(tEnd + 1, c).Select(r => Ident(T[r.a].Text))) + ")"; tEnd = c + 1; }
            for (int k = tEnd; k + 2 < y + 1 && k < y; k++)
                if (T[k].Is("ON") && (T[k + 1].Is("DELETE") || T[k + 1].Is("UPDATE")))
                {
                    int e = k + 2;
                    var act = new List<string>();
                    while (e < y && (T[e].Is("CASCADE") || T[e].Is("NO") || T[e].Is("ACTION") || T[e].Is("SET") || T[e].Is("NULL") || T[e].Is("DEFAULT"))) act.Add(T[e++].Up);
                    s += " ON " + T[k + 1].Up + " " + string.Join(" ", act);
                    k = e - 1;
                }
            return s;
        }

        static readonly HashSet<string> ColAttr = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "NOT","NULL","CONSTRAINT","PRIMARY","UNIQUE","CHECK","REFERENCES","IDENTITY","COLLATE","DEFAULT","ROWGUIDCOL","SPARSE","FOREIGN" };

        /// <summary>A column definition (CREATE TABLE, ALTER TABLE ADD, table variables).</summary>
        string Column(int x, int y, string tq)
        {
            string col = Ident(T[x].Text);
            // Computed columns raise an error in this stub, while SQL Server supports them.
            if (T[x + 1].Is("AS")) throw new TsqlError("Computed columns are not supported by the stand-in (" + T[x].Text + ").");
            int te = x + 2;
            if (te < y && T[te].IsOp("(")) te = Close(te) + 1;
            string tb;
            string pg = PgType(T.GetRange(x + 1, te - x - 1), true, out tb, out _);
            var sb = new StringBuilder(col + " " + pg);
            if (tb == "rowversion" || tb == "timestamp")
            {
                sb.Append(" NOT NULL DEFAULT nextval('__tsql_rowversion')");
                tr.Post.Add("CREATE TRIGGER " + Quote("__tsql_rv_" + T[x].Text) + " BEFORE UPDATE ON " + tq + " FOR EACH ROW EXECUTE FUNCTION __tsql_rv(" + Lit(T[x].Text.ToLowerInvariant()) + ")");
            }
            for (int i = te; i < y;)
            {
                var t = T[i];
                if (t.Is("IDENTITY"))
                {
                    string seed = "1", inc = "1";
                    i++;
                    if (i < y && T[i].IsOp("(")) { int c = Close(i); var r = Split(i + 1, c); seed = Sub(r[0].a, r[0].b); if (r.Count > 1) inc = Sub(r[1].a, r[1].b); i = c + 1; }
                    // GENERATED BY DEFAULT lets an INSERT set the identity column explicitly at
                    // any time. SQL Server rejects an explicit value unless IDENTITY_INSERT is ON
                    // for the table.
                    sb.Append(" GENERATED BY DEFAULT AS IDENTITY (START WITH " + seed + " INCREMENT BY " + inc + ")");
                }
                else if (t.Is("NOT") && T[i + 1].Is("NULL")) { sb.Append(" NOT NULL"); i += 2; }
                else if (t.Is("NULL")) { i++; }
                else if (t.Is("CONSTRAINT")) { if (!T[i + 2].Is("DEFAULT")) sb.Append(" CONSTRAINT " + Ident(T[i + 1].Text)); i += 2; }
                else if (t.Is("PRIMARY")) { sb.Append(" PRIMARY KEY"); i += 2; while (i < y && (T[i].Is("CLUSTERED") || T[i].Is("NONCLUSTERED"))) i++; }
                else if (t.Is("UNIQUE")) { sb.Append(" UNIQUE"); i++; while (i < y && (T[i].Is("CLUSTERED") || T[i].Is("NONCLUSTERED"))) i++; }
                else if (t.Is("DEFAULT"))
                {
                    int e = i + 1;
                    int d = 0;
                    for (; e < y; e++) { if (T[e].IsOp("(")) d++; else if (T[e].IsOp(")")) d--; else if (d == 0 && T[e].Kind == TK.Word && ColAttr.Contains(T[e].Text) && e > i + 1) break; }
                    sb.Append(" DEFAULT " + Sub(i + 1, e));
                    i = e;
                }
                else if (t.Is("CHECK")) { int c = Close(i + 1); sb.Append(" CHECK " + Sub(i + 1, c + 1)); i = c + 1; }
                else if (t.Is("REFERENCES"))
                {
                    int e = i + 1; while (e < y && !(T[e].Kind == TK.Word && ColAttr.Contains(T[e].Text) && !T[e].Is("NULL"))) e++;
                    sb.Append(" " + References(i, e)); i = e;
                }
                else if (t.Is("COLLATE")) i += 2;
                else i++;   // ROWGUIDCOL, SPARSE, CLUSTERED, ...
            }
            return sb.ToString();
        }

        void Drop(int a, int b)
        {
            tr.Kind = "ddl";
            string what = T[a + 1].Up;
            int i = a + 2;
            bool ifExists = T[i].Is("IF") && T[i + 1].Is("EXISTS");
            if (ifExists) i += 2;
            if (what == "INDEX")
            {
                // DROP INDEX t.ix | DROP INDEX ix ON t
                int e = NameEnd(i);
                W("DROP INDEX " + (ifExists ? "IF EXISTS " : "") + Ident(T[e - 1].Text));
                return;
            }
            if (what != "TABLE") throw new TsqlError("The stand-in does not support DROP " + T[a + 1].Text + ".", 102);
            W("DROP " + what + " " + (ifExists ? "IF EXISTS " : "") + string.Join(", ", Split(i, b).Select(r => Sub(r.a, r.b))));
        }

        void AlterTable(int a, int b)
        {
            tr.Kind = "ddl";
            if (!T[a + 1].Is("TABLE")) throw new TsqlError("The stand-in does not support ALTER " + T[a + 1].Text + ".", 102);
            int n1 = NameEnd(a + 2);
            string tq = Sub(a + 2, n1);
            tr.CreatedTable = T[n1 - 1].Text.ToLowerInvariant();
            int i = n1;
            var acts = new List<string>();
            if (T[i].Is("ADD"))
            {
                foreach (var (x, y) in Split(i + 1, b))
                {
                    if (T[x].Is("CONSTRAINT") && T[x + 2].Is("DEFAULT"))
                    {   // ADD CONSTRAINT df DEFAULT (expr) FOR col
                        int f = Find(x + 3, y, t => t.Is("FOR"));
                        acts.Add("ALTER COLUMN " + Ident(T[f + 1].Text) + " SET DEFAULT " + Sub(x + 3, f));
                    }
                    else if (T[x].Is("CONSTRAINT") || T[x].Is("PRIMARY") || T[x].Is("UNIQUE") || T[x].Is("FOREIGN") || T[x].Is("CHECK"))
                        acts.Add("ADD " + Constraint(x, y));
                    else acts.Add("ADD COLUMN " + Column(x, y, tq));
                }
            }
            else if (T[i].Is("ALTER") && T[i + 1].Is("COLUMN"))
            {
                string col = Ident(T[i + 2].Text);
                int te = i + 4;
                if (te < b && T[te].IsOp("(")) te = Close(te) + 1;
                string pg = PgType(T.GetRange(i + 3, te - i - 3), true, out _, out _);
                // When neither NULL nor NOT NULL follows the type, the column keeps its current
                // nullability here. SQL Server, under its default ANSI null setting, makes the
                // altered column nullable.
                acts.Add("ALTER COLUMN " + col + " TYPE " + pg + " USING " + col + "::" + pg);
                if (te < b && T[te].Is("NOT")) acts.Add("ALTER COLUMN " + col + " SET NOT NULL");
                else if (te < b && T[te].Is("NULL")) acts.Add("ALTER COLUMN " + col + " DROP NOT NULL");
            }
            else if (T[i].Is("DROP"))
            {
                int k = i + 1;
                string kind = T[k].Is("CONSTRAINT") ? "CONSTRAINT" : "COLUMN";
                if (T[k].Is("CONSTRAINT") || T[k].Is("COLUMN")) k++;
                // Each dropped column or constraint is given IF EXISTS, so a missing one is passed
                // over silently. SQL Server raises an error unless the statement itself says IF
                // EXISTS.
                foreach (var (x, y) in Split(k, b)) acts.Add("DROP " + kind + " IF EXISTS " + Ident(T[y - 1].Text));
            }
            else throw new TsqlError("The stand-in does not support this ALTER TABLE.", 102);
            W("ALTER TABLE " + tq + " " + string.Join(", ", acts));
        }

        // ---------- expressions ----------
        void Emit(int a, int b)
        {
            for (int i = a; i < b;) i = One(i, b);
        }

        int One(int i, int b)
        {
            var t = T[i];
            switch (t.Kind)
            {
                case TK.Str:
                    // a blank string compared with a value is typed text, so that an int column meets it as 0, as in T-SQL
                    bool blankCompared = t.Text.Trim() == "" && i > 0 && (T[i - 1].IsOp("=") || T[i - 1].IsOp("<>") || T[i - 1].IsOp("!="));
                    W(Lit(t.Text) + (blankCompared ? "::text" : "")); return i + 1;
                case TK.Num: W(t.Text); return i + 1;
                case TK.Hex: W("'\\x" + t.Text + "'::bytea"); return i + 1;
                case TK.Var:
                    if (i + 3 < b && T[i + 1].IsOp(".") && T[i + 3].IsOp("(") && XmlMethod(T[i + 2].Text, VarRef(t.Text), i + 3)) return Close(i + 3) + 1;
                    W(VarRef(t.Text)); return i + 1;
                case TK.QIdent: return Name(i, b);
                case TK.Op:
                    if (t.Text == "(")
                    {
                        int c = Close(i);
                        W("(");
                        if (i + 1 < c && (T[i + 1].Is("SELECT") || T[i + 1].Is("WITH"))) { if (T[i + 1].Is("SELECT")) SubQuery(i + 1, c); else Stmt(i + 1, c); }
                        else Emit(i + 1, c);
                        o.Append(")");
                        // (SELECT ... FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)')
                        if (c + 2 < T.Count && T[c + 1].IsOp(".") && T[c + 2].Is("value") && T[c + 3].IsOp("(")) return Close(c + 3) + 1;
                        return c + 1;
                    }
                    if (t.Text == "!<") W(">=");
                    else if (t.Text == "!>") W("<=");
                    else if (t.Text == "^") W("#");
                    else if (t.Text == "." ) o.Append(".");
                    else W(t.Text);
                    return i + 1;
            }
            string u = t.Up;
            bool next(string s) => i + 1 < b && T[i + 1].Is(s);
            bool nextOp(string s) => i + 1 < b && T[i + 1].IsOp(s);
            switch (u)
            {
                case "WITH":
                    // Table hints such as NOLOCK are dropped and have no effect on locking, where
                    // SQL Server applies them.
                    if (nextOp("(")) return Close(i + 1) + 1;   // table hint
                    break;
                // ILIKE imitates a case-insensitive collation, but PostgreSQL patterns have no [ ]
                // character sets. A T-SQL pattern such as '[a-c]%' therefore matches a literal
                // bracket here and does not match as it would in SQL Server.
                case "LIKE": W("ILIKE"); return i + 1;
                // The collation named after COLLATE is ignored, where SQL Server applies it to the
                // comparison or column.
                case "COLLATE": return i + 2;
                case "CROSS": if (next("APPLY")) { W("CROSS JOIN LATERAL"); return i + 2; } break;
                case "OUTER":
                    if (next("APPLY"))
                    {
                        int e = i + 2;
                        e = T[e].IsOp("(") ? Close(e) + 1 : NameEnd(e);
                        if (e < b && T[e].IsOp("(")) e = Close(e) + 1;
                        if (e < b && T[e].Is("AS")) e++;
                        if (e < b && IsAlias(T[e])) e++;
                        W("LEFT JOIN LATERAL"); Emit(i + 2, e); W("ON TRUE");
                        return e;
                    }
                    break;
                case "OFFSET":
                {
                    int r = Find(i + 1, b, x => x.Is("ROWS") || x.Is("ROW"));
                    if (r < b) { W("OFFSET (" + Sub(i + 1, r) + ") ROWS"); return r + 1; }
                    break;
                }
                case "FETCH":
                    if (next("NEXT") || next("FIRST"))
                    {
                        int r = Find(i + 2, b, x => x.Is("ROWS") || x.Is("ROW"));
                        W("FETCH NEXT (" + Sub(i + 2, r) + ") ROWS ONLY");
                        return r + 2;
                    }
                    break;
                case "ROWS": case "RANGE": if (next("BETWEEN") || next("UNBOUNDED") || next("CURRENT")) { W(u); return i + 1; } break;
                case "CURRENT": if (next("ROW")) { W("CURRENT ROW"); return i + 2; } break;
                case "CURRENT_TIMESTAMP": W("getdate()"); return i + 1;
                case "SELECT": { int e = Find(i, b, x => false); SubQuery(i, e); return e; }
            }
            if (Kw.Contains(u)) { W(u); return i + 1; }
            return Name(i, b);
        }

        /// <summary>A (possibly dotted) name: table, column, or a function call.</summary>
        int Name(int i, int b)
        {
            var parts = new List<string>();
            int k = i;
            while (k < b && T[k].IsName)
            {
                parts.Add(T[k].Text); k++;
                if (k < b && T[k].IsOp(".")) { k++; while (k < b && T[k].IsOp(".")) { k++; } if (k < b && T[k].IsOp("*")) { parts.Add("*"); k++; break; } }
                else break;
            }
            bool call = k < b && T[k].IsOp("(");
            if (call && k + 2 < T.Count && T[k + 1].Kind == TK.Word && IsHint(T[k + 1].Text)) { call = false; }
            // drop the database and dbo parts: db.dbo.t -> t, dbo.t -> t, dbo.t.col -> t.col
            string p0 = parts[0].ToLowerInvariant();
            if (parts.Count == 2 && p0 == "dbo") parts.RemoveAt(0);
            else if (parts.Count == 3 && p0 == "dbo") parts.RemoveAt(0);
            else if (parts.Count >= 3) parts = parts.Skip(parts.Count - (parts.Count == 4 ? 2 : 1)).ToList();
            string schema = parts.Count == 2 ? parts[0].ToLowerInvariant() : null;
            if (call)
            {
                int c = Close(k);
                if (parts.Count == 2 && XmlMethod(parts[1], Ident(parts[0]), k)) return c + 1;
                if (parts.Count == 1) Call(parts[0], k, c);
                else W(MapSchema(parts[parts.Count - 2]) + "." + Quote(parts[parts.Count - 1]) + "(" + string.Join(", ", Split(k + 1, c).Select(r => Sub(r.a, r.b))) + ")");
                return c + 1;
            }
            if (parts.Count == 2 && (schema == "sys" || schema == "information_schema"))
            { W(MapSchema(schema) + "." + Ident(parts[1])); }
            else W(string.Join(".", parts.Select(p => p == "*" ? "*" : Ident(p))));
            if (k < b && T[k].IsOp("(")) return Close(k) + 1;   // FROM t (NOLOCK)
            return k;
        }

        static string MapSchema(string s) => s.ToLowerInvariant() == "information_schema" ? "tsql_is" : s.ToLowerInvariant() == "sys" ? "sys" : "public";
        static bool IsHint(string w) => w.Equals("NOLOCK", StringComparison.OrdinalIgnoreCase) || w.Equals("READUNCOMMITTED", StringComparison.OrdinalIgnoreCase) || w.Equals("ROWLOCK", StringComparison.OrdinalIgnoreCase) || w.Equals("UPDLOCK", StringComparison.OrdinalIgnoreCase);

        static readonly Dictionary<string, string> Same = new[] {
            "LEFT","RIGHT","LTRIM","RTRIM","REPLACE","COALESCE","NULLIF","ROW_NUMBER","COUNT","SUM","AVG","MIN","MAX","SUBSTRING" }.ToDictionary(x => x, x => x.ToLowerInvariant(), StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, string> Renamed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            {"ISNULL","tsql_isnull"},{"LEN","tsql_len"},{"CHARINDEX","charindex"},{"NEWID","newid"},{"GETDATE","getdate"},
            {"STUFF","stuff"},{"FORMAT","tsql_format"},{"OBJECT_ID","object_id"},{"RAND","random"},
            {"ENCRYPTBYPASSPHRASE","encryptbypassphrase"},{"DECRYPTBYPASSPHRASE","decryptbypassphrase"} };
        static readonly Dictionary<string, string> Units = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            {"year","year"},{"yy","year"},{"yyyy","year"},{"quarter","quarter"},{"qq","quarter"},{"q","quarter"},{"month","month"},{"mm","month"},{"m","month"},
            {"dayofyear","dayofyear"},{"dy","dayofyear"},{"y","dayofyear"},{"day","day"},{"dd","day"},{"d","day"},{"week","week"},{"wk","week"},{"ww","week"},
            {"weekday","weekday"},{"dw","weekday"},{"w","weekday"},{"hour","hour"},{"hh","hour"},{"minute","minute"},{"mi","minute"},{"n","minute"},
            {"second","second"},{"ss","second"},{"s","second"},{"millisecond","millisecond"},{"ms","millisecond"} };

        string DateArg(int a, int b) => b - a == 1 && T[a].Kind == TK.Num ? "CAST(" + Lit("1900-01-01") + " AS timestamp) + " + T[a].Text + " * interval '1 day'" : Sub(a, b);
        string Unit(Token t) => Units.TryGetValue(t.Kind == TK.Str ? t.Text : t.Text, out var u) ? Lit(u) : throw new TsqlError("Invalid parameter 1 specified for date function: " + t.Text, 1023);

        void Call(string name, int open, int close)
        {
            var args = Split(open + 1, close);
            string A(int k) => Sub(args[k].a, args[k].b);
            string all() => string.Join(", ", args.Select(r => Sub(r.a, r.b)));
            string u = name.ToUpperInvariant();
            switch (u)
            {
                case "CONVERT":
                {
                    int te = args[0].b;
                    Convert(T.GetRange(args[0].a, te - args[0].a), A(1), args.Count > 2 ? A(2) : null);
                    return;
                }
                case "CAST":
                {
                    int asAt = -1, d = 0;
                    for (int k = open + 1; k < close; k++) { if (T[k].IsOp("(")) d++; else if (T[k].IsOp(")")) d--; else if (d == 0 && T[k].Is("AS")) asAt = k; }
                    Convert(T.GetRange(asAt + 1, close - asAt - 1), Sub(open + 1, asAt), null);
                    return;
                }
                case "DATEADD": W("dateadd(" + Unit(T[args[0].a]) + ", " + A(1) + ", " + DateArg(args[2].a, args[2].b) + ")"); return;
                case "DATEDIFF": W("datediff(" + Unit(T[args[0].a]) + ", " + DateArg(args[1].a, args[1].b) + ", " + DateArg(args[2].a, args[2].b) + ")"); return;
                case "SCOPE_IDENTITY": W(VarRef("@@scope_identity")); return;
                case "ERROR_MESSAGE": W(VarRef("@@error_message")); return;
            }
            // COUNT is int in T-SQL (bigint in PostgreSQL); a windowed one keeps its OVER after it
            if (u == "COUNT" && !(close + 1 < T.Count && T[close + 1].Is("OVER"))) W("CAST(count(" + all() + ") AS integer)");
            else if (Same.TryGetValue(u, out var pgName) || Renamed.TryGetValue(u, out pgName)) W(pgName + "(" + all() + ")");
            else W(Quote(name) + "(" + all() + ")");   // a user function (dbo. dropped)
        }

        /// <summary>The xml type's methods: x.nodes('path') as a rowset of elements, x.value('path', 'type') as a scalar.</summary>
        bool XmlMethod(string method, string target, int open)
        {
            var args = Split(open + 1, Close(open));
            if (method.Equals("nodes", StringComparison.OrdinalIgnoreCase) && args.Count == 1)
                W("unnest(xpath(" + Sub(args[0].a, args[0].b) + ", CAST(" + target + " AS xml)))");
            else if (method.Equals("value", StringComparison.OrdinalIgnoreCase) && args.Count == 2 && T[args[1].a].Kind == TK.Str)
                W("(SELECT v FROM XMLTABLE('/*' PASSING CAST(" + target + " AS xml) COLUMNS v " + PgType(Lexer.Lex(T[args[1].a].Text), false, out _, out _)
                  + " PATH " + Sub(args[0].a, args[0].b) + "))");
            else return false;
            return true;
        }

        void Convert(List<Token> type, string expr, string style)
        {
            string pg = PgType(type, false, out string tb, out int len);
            switch (tb)
            {
                case "char": case "nchar": case "varchar": case "nvarchar": case "text": case "ntext": case "sysname": case "xml":
                {
                    string s = "tsql_str(" + expr + (style != null ? ", " + style : "") + ")";
                    if (type.Any(x => x.Is("MAX")) || tb == "text" || tb == "ntext" || tb == "xml") W(s);
                    else W("left(" + s + ", " + (len < 0 ? 30 : len) + ")");
                    return;
                }
                case "datetime": case "smalldatetime": case "datetime2": case "date":
                    if (style != null) W("CAST(tsql_todate(" + expr + ", " + style + ") AS " + pg + ")");
                    else W("CAST(" + expr + " AS " + pg + ")");
                    return;
                case "int": case "integer": case "bigint": case "smallint": case "tinyint":
                    W("CAST(tsql_trunc(" + expr + ") AS " + pg + ")");
                    return;
                default: W("CAST(" + expr + " AS " + pg + ")"); return;
            }
        }
    }
}
