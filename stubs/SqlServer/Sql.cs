/*
 * Runs each connection's T-SQL in SQLite: Tokenize splits the text, Split cuts a batch into
 * statements, Translate rewrites each one into SQLite's dialect, and Execute runs it on the
 * session's own SqliteConnection, writing rows and DONE tokens through TdsWriter. Result column
 * types come from the declarations that LoadSchema stores in the static Tables, so LoadSchema has
 * to run before the first session starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public enum Tk { Word, Name, Str, Num, Param, Sym }

// One T-SQL token; ToString gives its SQLite spelling.
public sealed class Token
{
    public Tk Kind;
    public string Text;
    public bool Unicode;

    public Token(Tk kind, string text) { Kind = kind; Text = text; }
    public bool Is(string s) { return (Kind == Tk.Word || Kind == Tk.Sym) && Text.Equals(s, StringComparison.OrdinalIgnoreCase); }
    public bool IsAny(string words) { return Kind == Tk.Word && words.Split(' ').Any(Is); }

    public override string ToString()
    {
        return Kind == Tk.Name ? "\"" + Text.Replace("\"", "\"\"") + "\"" : Kind == Tk.Str ? "'" + Text.Replace("'", "''") + "'"
            : Kind == Tk.Param ? Text.ToLowerInvariant() : Text;
    }
}

public sealed class SqlError : Exception
{
    public int Number;
    public SqlError(int number, string message) : base(message) { Number = number; }
}

// A parsed SELECT: its output items and its FROM sources (alias -> table name or sub-query).
sealed class Query
{
    public List<(List<Token> Expr, string Name)> Items = new List<(List<Token>, string)>();
    public Dictionary<string, object> Sources = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
}

// Runs the T-SQL batches of one client connection in SQLite and writes the replies.
public sealed class Sql
{
    public static string ConnectionString;
    public static bool Log;
    static long lastTransaction;
    // the SQL Server type of each table's columns, as the schema declares them
    static readonly Dictionary<string, Dictionary<string, SqlType>> Tables = new Dictionary<string, Dictionary<string, SqlType>>(StringComparer.OrdinalIgnoreCase);
    const string Keywords = "SELECT FROM WHERE GROUP ORDER BY HAVING LIMIT UNION EXCEPT INTERSECT AS ON JOIN LEFT RIGHT INNER OUTER CROSS FULL APPLY "
        + "AND OR NOT CASE WHEN THEN ELSE END NULL IS IN LIKE BETWEEN EXISTS DISTINCT ALL ASC DESC COLLATE ESCAPE INTO VALUES SET";
    const string Clauses = "FROM WHERE GROUP ORDER HAVING LIMIT UNION EXCEPT INTERSECT INTO";

    readonly SqliteConnection conn;
    Dictionary<string, (SqlType Type, object Value)> ps;
    long transaction;

    public Sql()
    {
        conn = new SqliteConnection(ConnectionString);
        conn.Open();
    }

    static SqlType Column(string table, string column)
    {
        return table != null && column != null && Tables.TryGetValue(table, out var t) && t.TryGetValue(column, out var c) ? c : null;
    }

    // Translates the schema's CREATE TABLEs to SQLite and records the columns' types. Text
    // compares ignoring case, as SQL Server's default collation does; triggers store decimals
    // rounded to their scale and dates in one text form (DateFormat), as SQL Server would.
    public static string LoadSchema(string schema)
    {
        var ddl = new StringBuilder();
        var t = Tokenize(schema);
        for (int i = 0; i + 2 < t.Count; i++)
        {
            if (!t[i].Is("CREATE") || !t[i + 1].Is("TABLE")) continue;
            int j = i + 2;
            string table = t[j++].Text;
            for (; t[j].Is("."); j += 2) table = t[j + 1].Text;
            i = Match(t, j);
            var cols = Tables[table] = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);
            var defs = new List<string>();
            var fix = new List<string>();
            // Table-level constraints are dropped, and of the column options only IDENTITY and NOT
            // NULL are kept. So primary keys, unique and foreign keys and defaults are not
            // enforced here, unlike SQL Server, which enforces them.
            foreach (var (s, e) in SplitArgs(t, j + 1, i).Where(x => !t[x.Item1].IsAny("CONSTRAINT PRIMARY UNIQUE FOREIGN")))
            {
                int n = s + 1;
                while (n < e && !t[n].IsAny("IDENTITY NULL NOT PRIMARY DEFAULT CONSTRAINT COLLATE")) n++;
                string type = string.Concat(t.Skip(s + 1).Take(n - s - 1).Select(x => x.Text)).ToLowerInvariant();
                var c = cols[t[s].Text] = SqlType.Parse(type);
                string name = t[s].ToString();
                bool identity = t.Skip(n).Take(e - n).Any(x => x.Is("IDENTITY"));
                bool notNull = t.Skip(n).Take(e - n).Any(x => x.Is("NOT"));
                // SQLite ignores the length in a declared type, so a string longer than its column
                // is stored whole, where SQL Server refuses it as truncated. IDENTITY's seed and
                // increment are also dropped, and an explicit value can be inserted without
                // IDENTITY_INSERT, which SQL Server requires.
                defs.Add(name + (identity ? " INTEGER PRIMARY KEY AUTOINCREMENT" : " " + type.Replace("(max)", "(-1)")
                    + (c.Kind == 'S' ? " COLLATE NOCASE" : "") + (notNull ? " NOT NULL" : "")));
                if (c.Kind == 'D') fix.Add(name + " = round(" + name + ", " + c.Scale + ")");
                if (c.Kind == 'T') fix.Add(name + " = coalesce(strftime('%Y-%m-%d %H:%M:%f', " + name + "), " + name + ")");
            }
            ddl.Append("CREATE TABLE \"" + table + "\" (\n    " + string.Join(",\n    ", defs) + "\n);\n");
            foreach (var ev in fix.Count > 0 ? new[] { "INSERT", "UPDATE" } : new string[0])
            {
                ddl.Append("CREATE TRIGGER \"" + table + "_" + ev + "\" AFTER " + ev + " ON \"" + table + "\" BEGIN UPDATE \"" + table
                    + "\" SET " + string.Join(", ", fix) + " WHERE rowid = NEW.rowid; END;\n");
            }
        }
        return ddl.ToString();
    }

    public static List<Token> Tokenize(string sql)
    {
        var list = new List<Token>();
        for (int i = 0, n = sql.Length; i < n;)
        {
            char c = sql[i];
            int start = i;
            if (char.IsWhiteSpace(c))
            {
                i++;
            }
            else if (c == '-' && i + 1 < n && sql[i + 1] == '-')
            {
                while (i < n && sql[i] != '\n') i++;
            }
            else if (c == '/' && i + 1 < n && sql[i + 1] == '*')
            {
                int e = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = e < 0 ? n : e + 2;
            }
            else if (c == '[' || c == '"' || c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
            {
                // [name], "name", 'string' or N'string'; the closing quote is doubled inside
                bool unicode = c == 'N' || c == 'n';
                i += unicode ? 1 : 0;
                char close = sql[i] == '[' ? ']' : sql[i];
                var sb = new StringBuilder();
                for (i++; i < n && (sql[i] != close || (i + 1 < n && sql[i + 1] == close)); i++)
                {
                    sb.Append(sql[i]);
                    if (sql[i] == close) i++;
                }
                i++;
                list.Add(new Token(close == '\'' ? Tk.Str : Tk.Name, sb.ToString()) { Unicode = unicode });
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
            {
                while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '.')) i++;
                list.Add(new Token(Tk.Num, sql.Substring(start, i - start)));
            }
            else if (c == '@' || c == '_' || c == '#' || char.IsLetter(c))
            {
                for (i++; i < n && (char.IsLetterOrDigit(sql[i]) || "_@#$".IndexOf(sql[i]) >= 0); i++) { }
                list.Add(new Token(c == '@' ? Tk.Param : Tk.Word, sql.Substring(start, i - start)));
            }
            else
            {
                string two = i + 1 < n ? sql.Substring(i, 2) : "";
                i += "<= >= <> != ||".Split(' ').Contains(two) ? 2 : 1;
                list.Add(new Token(Tk.Sym, sql.Substring(start, i - start)));
            }
        }
        return list;
    }

    static int Depth(Token t) { return t.Is("(") || t.Is("CASE") ? 1 : t.Is(")") || t.Is("END") ? -1 : 0; }
    static bool IsIdent(Token t) { return t.Kind == Tk.Name || (t.Kind == Tk.Word && !t.IsAny(Keywords)); }

    // Index of the ) or END that closes the ( or CASE at i.
    static int Match(List<Token> t, int i)
    {
        for (int depth = 0; i < t.Count; i++)
        {
            if ((depth += Depth(t[i])) == 0) return i;
        }
        return t.Count - 1;
    }

    // The comma-separated parts of t[s..e) at depth 0.
    static List<(int, int)> SplitArgs(List<Token> t, int s, int e)
    {
        var parts = new List<(int, int)>();
        for (int i = s, depth = 0; i < e; i++)
        {
            depth += Depth(t[i]);
            if (depth == 0 && t[i].Is(","))
            {
                parts.Add((s, i));
                s = i + 1;
            }
        }
        if (e > s) parts.Add((s, e));
        return parts;
    }

    // Splits a batch into statements: at ';' or where a statement keyword starts a new one
    // (EF sends INSERT ... VALUES (...) and SELECT ... on new lines without ';').
    static List<List<Token>> Split(List<Token> tokens)
    {
        var all = new List<List<Token>> { new List<Token>() };
        int depth = 0;
        foreach (var t in tokens)
        {
            var cur = all[all.Count - 1];
            bool starts = cur.Count > 0 && depth == 0 && (t.Is(";") || (t.IsAny("SELECT")
                ? !(cur[0].Is("INSERT") && !cur.Any(x => x.Is("VALUES"))) && !cur[cur.Count - 1].IsAny("UNION ALL EXCEPT INTERSECT")
                : t.Is("SET") ? !cur[0].Is("UPDATE") || cur.Any(x => x.Is("SET"))
                : t.IsAny("INSERT UPDATE DELETE DECLARE BEGIN COMMIT ROLLBACK EXEC EXECUTE CREATE DROP ALTER")));
            if (starts) all.Add(cur = new List<Token>());
            depth += t.Is("(") ? 1 : t.Is(")") ? -1 : 0;
            if (!t.Is(";")) cur.Add(t);
        }
        return all.Where(x => x.Count > 0).ToList();
    }

    // T-SQL to SQLite for one statement.
    static List<Token> Translate(List<Token> t)
    {
        var r = new List<Token>();
        for (int i = 0; i < t.Count; i++)
        {
            var k = t[i];
            var next = i + 1 < t.Count ? t[i + 1] : new Token(Tk.Sym, "");
            if (k.Kind != Tk.Str && k.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && next.Is("."))
            {
                i++;   // [dbo].[T] -> "T"
            }
            else if (k.Kind == Tk.Param && (k.Text.ToUpperInvariant() == "@@ROWCOUNT" || k.Text.ToUpperInvariant() == "@@IDENTITY"))
            {
                // changes() counts only the rows changed by the last INSERT, UPDATE or DELETE,
                // while SQL Server's @@ROWCOUNT also counts the rows a SELECT returned.
                r.AddRange(Tokenize(k.Text.ToUpperInvariant() == "@@IDENTITY" ? "last_insert_rowid()" : "changes()"));
            }
            else if (k.Is("COLLATE"))
            {
                // SQL Server's _CS_ collations compare case-sensitively, the others ignore case
                r.Add(k);
                r.Add(new Token(Tk.Word, next.Text.IndexOf("_CS", StringComparison.OrdinalIgnoreCase) >= 0 ? "BINARY" : "NOCASE"));
                i++;
            }
            else
            {
                // SCOPE_IDENTITY and @@IDENTITY both become SQLite's last inserted rowid on this
                // connection, so they are not told apart here. In SQL Server, SCOPE_IDENTITY
                // leaves out identities made outside the current scope, such as by triggers.
                r.Add(k.Is("scope_identity") ? new Token(Tk.Word, "last_insert_rowid") : k);
                if ((k.Is("INSERT") && !next.Is("INTO")) || (k.Is("DELETE") && !next.Is("FROM"))) r.Add(new Token(Tk.Word, k.Is("INSERT") ? "INTO" : "FROM"));
            }
        }
        // TOP (n) becomes LIMIT n at the end of its SELECT, innermost first
        for (int i = r.Count - 1; i >= 0; i--)
        {
            if (!r[i].Is("TOP") || i + 1 >= r.Count) continue;
            int end = r[i + 1].Is("(") ? Match(r, i + 1) + 1 : i + 2, j = i;
            var count = r.GetRange(i + 1, end - i - 1);
            r.RemoveRange(i, end - i);
            for (int depth = 0; j < r.Count && (depth += r[j].Is("(") ? 1 : r[j].Is(")") ? -1 : 0) >= 0 && !(depth == 0 && r[j].IsAny("UNION EXCEPT INTERSECT")); j++) { }
            r.InsertRange(j, new[] { new Token(Tk.Word, "LIMIT") }.Concat(count));
        }
        return r;
    }

    // Runs a batch. A plain batch ends with a final DONE; an RPC's statements end with
    // DONEINPROC and the caller adds RETURNSTATUS and DONEPROC. False after an error.
    public bool Run(string sql, Dictionary<string, (SqlType, object)> parameters, TdsWriter w, bool rpc)
    {
        ps = parameters;
        if (Log)
        {
            var values = ps.Select(p => (p.Key + "=" + p.Value.Item2).PadRight(61).Substring(0, 61).Trim());
            Console.Error.WriteLine("SQL: " + sql.Replace("\r", "").Replace("\n", " ") + (ps.Count > 0 ? "  -- " + string.Join(", ", values) : ""));
        }
        var statements = Split(Tokenize(sql));
        for (int i = 0; i < statements.Count; i++)
        {
            try
            {
                Execute(statements[i], w, rpc ? 0xFF : 0xFD, rpc || i < statements.Count - 1 ? 1 : 0);
            }
            catch (Exception e)
            {
                string m = e.Message;
                Console.Error.WriteLine("FAILED: " + m + "\n  statement: " + string.Join(" ", statements[i]) + "\n  batch: " + sql);
                // Only a SqlError carries a real SQL Server number. Any other failure gets one
                // guessed from the words of SQLite's message, or 50000 when none matches, so it
                // can differ from the number SQL Server would give for the same failure.
                int number = e is SqlError se ? se.Number : m.Contains("no such table") ? 208 : m.Contains("column") ? 207
                    : m.Contains("syntax error") ? 102 : m.Contains("UNIQUE constraint") ? 2627 : m.Contains("NOT NULL constraint") ? 515 : 50000;
                w.Error(number, m);
                if (!rpc) w.Done(0xFD, 0x02, 0, 0);
                return false;
            }
        }
        if (!rpc && statements.Count == 0) w.Done(0xFD, 0, 0, 0);
        return true;
    }

    void Execute(List<Token> st, TdsWriter w, int token, int more)
    {
        // USE is acknowledged too, but the connection stays on the one SQLite file whatever
        // database it names, unlike SQL Server, which switches to that database.
        if (st[0].IsAny("SET USE"))
        {
            w.Done(token, more, 0, 0);   // session settings are ignored
            return;
        }
        var t = Translate(st);
        using (var cmd = conn.CreateCommand())
        {
            cmd.CommandText = string.Join(" ", t);
            foreach (var p in t.Where(x => x.Kind == Tk.Param).Select(x => x.ToString()).Distinct())
            {
                if (ps.TryGetValue(p, out var v)) cmd.Parameters.AddWithValue(p, v.Value);
            }
            using (var reader = cmd.ExecuteReader())
            {
                if (reader.FieldCount == 0)
                {
                    int verb = st[0].Is("INSERT") ? 0xC3 : st[0].Is("DELETE") ? 0xC4 : st[0].Is("UPDATE") ? 0xC5 : 0;
                    w.Done(token, more | (verb != 0 ? 0x10 : 0), verb, Math.Max(0, reader.RecordsAffected));
                    return;
                }
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    rows.Add(new object[reader.FieldCount]);
                    reader.GetValues(rows[rows.Count - 1]);
                }
                var types = Types(t, reader, rows, out var names);
                w.ColMetadata(names, types);
                foreach (var row in rows) w.Row(types, row);
                w.Done(token, more | 0x10, 0xC1, rows.Count);
            }
        }
    }

    // Result column types by SQL Server's rules: a table column keeps its declared type,
    // a computed one is typed from its expression; failing both, from its values.
    SqlType[] Types(List<Token> t, SqliteDataReader reader, List<object[]> rows, out string[] names)
    {
        int n = reader.FieldCount, sel = t.FindIndex(x => x.Is("SELECT"));
        var types = new SqlType[n];
        names = new string[n];
        var q = sel < 0 ? null : ParseSelect(t, sel, t.Count);
        System.Data.DataTable schema = null;
        for (int i = 0; i < n; i++)
        {
            if (q != null && q.Items.Count == n)
            {
                types[i] = TypeOf(q.Items[i].Expr, 0, q.Items[i].Expr.Count, q);
                names[i] = q.Items[i].Name ?? "";
            }
            if (types[i] == null)
            {
                // SQLite knows which table column a result column comes from
                schema = schema ?? reader.GetSchemaTable();
                types[i] = Column(schema.Rows[i]["BaseTableName"] as string, schema.Rows[i]["BaseColumnName"] as string);
            }
            var v = rows.Select(r => r[i]).FirstOrDefault(x => !(x is DBNull));
            // When neither the schema nor the expression yields a type, the first non-null value
            // decides: long gives bigint, double gives float, and anything else gives
            // nvarchar(max). A column that is all null comes out as int, where SQL Server reports
            // the column's real type.
            types[i] = types[i] ?? (v is long ? SqlType.BigInt : v is double ? SqlType.Float : v == null ? SqlType.Int : SqlType.NVarCharMax);
            names[i] = names[i] ?? (Tokenize(reader.GetName(i)).Count == 1 ? reader.GetName(i) : "");
        }
        return types;
    }

    Query ParseSelect(List<Token> t, int i, int end)
    {
        var q = new Query();
        int start = ++i < end && t[i].IsAny("DISTINCT ALL") ? ++i : i;
        for (int depth = 0; i < end && !(depth == 0 && t[i].IsAny(Clauses)); i++)
        {
            depth += Depth(t[i]);
            if (depth == 0 && t[i].Is(","))
            {
                AddItem(q, t.GetRange(start, i - start));
                start = i + 1;
            }
        }
        AddItem(q, t.GetRange(start, i - start));
        if (i < end && t[i].Is("FROM")) Sources(t, i + 1, end, q);
        return q;
    }

    static void AddItem(Query q, List<Token> e)
    {
        int n = e.Count;
        if (n == 0) return;
        bool alias = n >= 2 && (e[n - 2].Is("AS") || (IsIdent(e[n - 1]) && (e[n - 2].Kind != Tk.Sym || e[n - 2].Is(")"))));   // x AS a, x a
        if (alias) q.Items.Add((e.GetRange(0, e[n - 2].Is("AS") ? n - 2 : n - 1), e[n - 1].Text));
        else q.Items.Add((e, IsIdent(e[n - 1]) && (n == 1 || (n == 3 && e[1].Is("."))) ? e[n - 1].Text : null));
    }

    // FROM: tables and sub-queries with their aliases, through joins.
    void Sources(List<Token> t, int i, int end, Query q)
    {
        for (bool expect = true; i < end && !t[i].IsAny(Clauses);)
        {
            if (expect && (t[i].Is("(") || IsIdent(t[i])))
            {
                int close = t[i].Is("(") ? Match(t, i) : i;
                object source = t[i].Kind == Tk.Name || t[i].Kind == Tk.Word ? t[i].Text : t[i + 1].Is("SELECT") ? ParseSelect(t, i + 1, close) : null;
                if (source == null) Sources(t, i + 1, close, q);   // ( joins )
                for (i = close + 1; i + 1 < end && t[i].Is(".") && source is string; i += 2) source = t[i + 1].Text;
                if (i < end && t[i].Is("AS")) i++;
                string alias = i < end && IsIdent(t[i]) ? t[i++].Text : source as string;
                if (source != null && alias != null) q.Sources[alias] = source;
                expect = false;
            }
            else
            {
                expect = t[i].Is(",") || t[i].IsAny("JOIN APPLY");
                i = t[i].Is("(") ? Match(t, i) + 1 : i + 1;
            }
        }
    }

    SqlType TypeOf(List<Token> e, int s, int n, Query q)
    {
        for (; n - s >= 2 && e[s].Is("(") && Match(e, s) == n - 1; s++, n--)
        {
            if (!e[s + 1].Is("SELECT")) continue;
            var sub = ParseSelect(e, s + 1, n - 1);   // (SELECT ...): its first column
            return sub.Items.Count == 0 ? null : TypeOf(sub.Items[0].Expr, 0, sub.Items[0].Expr.Count, sub);
        }
        if (n <= s) return null;
        var k = e[s];
        if (n - s == 1)
        {
            int dot = k.Text.IndexOf('.');
            return k.Kind == Tk.Num ? (dot >= 0 ? SqlType.Decimal(k.Text.Length - 1, k.Text.Length - dot - 1) : k.Text.Length < 10 ? SqlType.Int : SqlType.BigInt)
                : k.Kind == Tk.Str ? (k.Unicode ? SqlType.NVarChar : SqlType.Parse("varchar(8000)"))
                : k.Kind == Tk.Param ? (ps.TryGetValue(k.ToString(), out var p) ? p.Type : null)
                : Resolve(null, k.Text, q);
        }
        if (n - s == 3 && e[s + 1].Is(".")) return Resolve(k.Text, e[s + 2].Text, q);
        if (k.Is("CASE") && Match(e, s) == n - 1)
        {
            // the type of the first THEN (or ELSE) branch that has one
            for (int i = s + 1, depth = 0; i < n - 1; i++)
            {
                depth += Depth(e[i]);
                if (depth != 0 || !e[i].IsAny("THEN ELSE")) continue;
                int j = i + 1;
                for (int d = 0; j < n - 1 && !(d == 0 && e[j].IsAny("WHEN ELSE")); j++) d += Depth(e[j]);
                var r = TypeOf(e, i + 1, j, q);
                if (r != null) return r;
            }
            return null;
        }
        if (k.Kind == Tk.Word && e[s + 1].Is("(") && Match(e, s + 1) == n - 1)
        {
            string f = k.Text.ToLowerInvariant();
            var args = SplitArgs(e, s + 2, n - 1);
            if (f == "cast")
            {
                int at = args.Count == 1 ? e.FindLastIndex(n - 1, n - s, x => x.Is("AS")) : -1;
                return at > s ? SqlType.Parse(string.Concat(e.Skip(at + 1).Take(n - 2 - at).Select(x => x.Text))) : null;
            }
            var a = args.Count == 0 ? null : TypeOf(e, args[0].Item1 + (e[args[0].Item1].Is("DISTINCT") ? 1 : 0), args[0].Item2, q);
            switch (f)
            {
                case "count": case "changes":
                    return SqlType.Int;
                case "sum":
                    return a == null ? null : a.Kind == 'D' ? SqlType.Decimal(38, a.Scale) : a.Kind == 'I' && a.Size < 8 ? SqlType.Int : a;
                case "max": case "min": case "abs": case "round": case "coalesce":
                    return a;
                case "last_insert_rowid":
                    return SqlType.Decimal(38, 0);
                default:
                    return null;
            }
        }
        // an arithmetic expression: its operand of highest precedence
        SqlType best = null;
        for (int i = s, start = s, depth = 0; i <= n; i++)
        {
            depth += i < n ? Depth(e[i]) : 0;
            if (i < n && !(depth == 0 && e[i].Kind == Tk.Sym && "+-*/%||".Contains(e[i].Text))) continue;
            if (i == n && start == s) return null;
            var r = i > start ? TypeOf(e, start, i, q) : null;
            best = r != null && (best == null || r.Rank > best.Rank) ? r : best;
            start = i + 1;
        }
        return best;
    }

    // The type of column [qualifier].[column] of q's sources: a table's or a sub-query's.
    SqlType Resolve(string qualifier, string column, Query q)
    {
        foreach (var source in q.Sources.Where(x => qualifier == null || x.Key.Equals(qualifier, StringComparison.OrdinalIgnoreCase)))
        {
            var item = (source.Value as Query)?.Items.FirstOrDefault(x => column.Equals(x.Name, StringComparison.OrdinalIgnoreCase));
            var r = source.Value is string table ? Column(table, column) : item?.Expr != null ? TypeOf(item.Value.Expr, 0, item.Value.Expr.Count, (Query)source.Value) : null;
            if (r != null) return r;
        }
        return null;
    }

    void NonQuery(string sql)
    {
        using (var cmd = new SqliteCommand(sql, conn)) cmd.ExecuteNonQuery();
    }

    // Transactions: BEGIN IMMEDIATE takes SQLite's write lock at once, so that two
    // transactions wait for each other instead of failing later.
    public void Begin(TdsWriter w)
    {
        // A second BEGIN while a transaction is open is ignored, and the first COMMIT then ends
        // the whole transaction. SQL Server nests them instead, raising @@TRANCOUNT and committing
        // only when it falls back to zero.
        if (transaction != 0) return;
        NonQuery("BEGIN IMMEDIATE");
        transaction = Interlocked.Increment(ref lastTransaction);
        w.EnvChange(8, BitConverter.GetBytes(transaction), new byte[0]);
    }

    public void End(TdsWriter w, bool commit)
    {
        if (transaction == 0) throw new SqlError(commit ? 3902 : 3903, "The " + (commit ? "COMMIT" : "ROLLBACK") + " TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        var old = BitConverter.GetBytes(transaction);
        transaction = 0;
        try
        {
            NonQuery(commit ? "COMMIT" : "ROLLBACK");
        }
        catch when (commit)
        {
            try { NonQuery("ROLLBACK"); } catch { }
            throw;
        }
        catch
        {
        }
        w.EnvChange(commit ? 9 : 10, new byte[0], old);
    }

    // A pooled connection's reset, or its end: roll back what is left open.
    public void Reset()
    {
        if (transaction != 0) End(new TdsWriter(), false);
    }

    public void Close()
    {
        Reset();
        conn.Dispose();
    }
}
