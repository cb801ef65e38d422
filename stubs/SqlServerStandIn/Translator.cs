// T-SQL to SQLite for the SQL Server stand-in (see Program.cs). It rewrites only what this
// project sends: DataAccess's statements, EF6's SqlServer provider (existence and history checks,
// migration DDL, queries, inserts with scope_identity, the migration history row), the given SQL of
// WorkstationRequestRepository.UpdateStatus and SqlServerMigrationSqlGenerator's output.
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public enum Kind { Word, Bracket, String, Number, Hex, Symbol }

public record Token(Kind Kind, string Text)
{
    public string Upper => Text.ToUpperInvariant();
    public bool Is(string word) => (Kind == Kind.Word || Kind == Kind.Symbol) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
    /// <summary>The name of a word or bracketed identifier.</summary>
    public string Name => Kind == Kind.Bracket ? Text[1..^1] : Text;
    public bool IsDbo => Kind is Kind.Word or Kind.Bracket && Name.Equals("dbo", StringComparison.OrdinalIgnoreCase);
}

public static class Translator
{
    public class Step
    {
        public string Sql;
        public Dictionary<int, SqlType> Hints = new();
        public (int Number, string Message)? Error;
        public string UseDatabase;
    }

    public static List<Token> Tokenize(string sql)
    {
        var tokens = new List<Token>();
        int i = 0;
        while (i < sql.Length)
        {
            char c = sql[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-') { while (i < sql.Length && sql[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*') { int e = sql.IndexOf("*/", i + 2); i = e < 0 ? sql.Length : e + 2; continue; }
            int start = i;
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\''))
            {
                if (c != '\'') i++;
                i++;
                var text = new StringBuilder();
                while (i < sql.Length)
                {
                    if (sql[i] == '\'')
                    {
                        if (i + 1 < sql.Length && sql[i + 1] == '\'') { text.Append('\''); i += 2; continue; }
                        i++;
                        break;
                    }
                    text.Append(sql[i++]);
                }
                tokens.Add(new Token(Kind.String, text.ToString()));
                continue;
            }
            if (c == '[')
            {
                while (i < sql.Length && sql[i] != ']') i++;
                i++;
                tokens.Add(new Token(Kind.Bracket, sql[start..Math.Min(i, sql.Length)]));
                continue;
            }
            if (c == '0' && i + 1 < sql.Length && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
            {
                i += 2;
                while (i < sql.Length && Uri.IsHexDigit(sql[i])) i++;
                tokens.Add(new Token(Kind.Hex, sql[(start + 2)..i]));
                continue;
            }
            if (char.IsDigit(c))
            {
                while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                tokens.Add(new Token(Kind.Number, sql[start..i]));
                continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
            {
                while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                tokens.Add(new Token(Kind.Word, sql[start..i]));
                continue;
            }
            string two = i + 1 < sql.Length ? sql.Substring(i, 2) : "";
            if (two is "<=" or ">=" or "<>" or "!=")
            {
                tokens.Add(new Token(Kind.Symbol, two));
                i += 2;
                continue;
            }
            tokens.Add(new Token(Kind.Symbol, c.ToString()));
            i++;
        }
        return tokens;
    }

    static readonly HashSet<string> Starters = new(StringComparer.OrdinalIgnoreCase)
        { "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP", "DECLARE", "EXEC", "EXECUTE", "USE", "SET", "IF" };

    /// <summary>
    /// Splits a batch into statements at ';' and at statement keywords outside parentheses.
    /// </summary>
    public static List<List<Token>> Split(string sql)
    {
        var statements = new List<List<Token>>();
        var current = new List<Token>();
        int depth = 0;
        foreach (Token t in Tokenize(sql))
        {
            if (t.Is("(")) depth++;
            if (t.Is(")")) depth--;
            if (depth == 0 && t.Is(";"))
            {
                if (current.Count > 0) statements.Add(current);
                current = new List<Token>();
                continue;
            }
            if (depth == 0 && current.Count > 0 && t.Kind == Kind.Word && StartsStatement(t, current))
            {
                statements.Add(current);
                current = new List<Token>();
            }
            current.Add(t);
        }
        if (current.Count > 0) statements.Add(current);
        return statements;
    }

    static bool StartsStatement(Token t, List<Token> current)
    {
        Token first = current[0], previous = current[^1];
        if (previous.Is("ON") || first.Is("IF")) return false;
        if (t.Is("SET") && first.Is("UPDATE")) return false;
        if (first.Is("ALTER") && (t.Is("ALTER") || t.Is("DROP"))) return false;
        if (t.Is("SELECT"))
        {
            if (previous.Is("UNION") || previous.Is("ALL") || previous.Is("EXCEPT") || previous.Is("INTERSECT") || previous.Is("AS")) return false;
            if (first.Is("INSERT")) return current.Any(x => x.Is("VALUES"));
            if (first.Is("CREATE")) return false;
            return true;
        }
        return Starters.Contains(t.Text);
    }

    /// <summary>
    /// IF condition statement [ELSE statement]: the three parts, the last one empty without ELSE.
    /// </summary>
    public static (List<Token> Condition, List<Token> Then, List<Token> Else) SplitIf(List<Token> tokens)
    {
        int depth = 0, then = -1, otherwise = tokens.Count;
        for (int i = 1; i < tokens.Count; i++)
        {
            if (tokens[i].Is("(")) depth++;
            if (tokens[i].Is(")")) depth--;
            if (depth != 0) continue;
            if (then < 0 && tokens[i].Kind == Kind.Word && (tokens[i].Is("SELECT") || Starters.Contains(tokens[i].Text)) && !tokens[i].Is("IF")) then = i;
            else if (then > 0 && tokens[i].Is("ELSE")) { otherwise = i; break; }
        }
        return (tokens.GetRange(1, then - 1), tokens.GetRange(then, otherwise - then), tokens.Skip(otherwise + 1).ToList());
    }

    public static Step Translate(List<Token> tokens)
    {
        var step = new Step();
        string head = string.Join(" ", tokens.Take(3).Select(t => t.Upper));
        Token Target(int index) => tokens.Skip(index).First(t => t.Kind is Kind.Word or Kind.Bracket && !t.IsDbo);

        // SET, ALTER DATABASE and DECLARE statements succeed with no SQL and no effect, where SQL
        // Server would apply the option or declare the variable.
        if (tokens[0].Is("SET") || head.StartsWith("ALTER DATABASE") || tokens[0].Is("DECLARE"))
            return step;
        if (tokens[0].Is("USE"))
        {
            step.UseDatabase = tokens[1].Name;
            return step;
        }
        if (head.StartsWith("CREATE DATABASE"))
        {
            Database.Open(tokens[2].Name).Release();
            return step;
        }
        if (head.StartsWith("DROP DATABASE"))
        {
            // A database with no file here is dropped without error, where SQL Server reports
            // error 3701.
            File.Delete(Database.FileOf(tokens[2].Name));
            return step;
        }
        if (head.StartsWith("DROP PROCEDURE") || head.StartsWith("DROP PROC"))
        {
            // No procedures exist here, so every DROP PROCEDURE fails with this error.
            step.Error = (3701, $"Cannot drop the procedure '{Target(2).Name}', because it does not exist or you do not have permission.");
            return step;
        }
        if (head.StartsWith("ALTER TABLE"))
        {
            // SQLite keeps no foreign keys added later and no column type changes.
            int at = tokens.FindIndex(3, t => t.Is("ADD") || t.Is("DROP") || t.Is("ALTER") || t.Is("WITH"));
            // Every ALTER TABLE other than adding a column returns an empty step and succeeds with
            // no change, including DROP COLUMN, DROP CONSTRAINT and ALTER COLUMN.
            if (at < 0 || !tokens[at].Is("ADD") || tokens[at + 1].Is("CONSTRAINT"))
                return step;
        }

        var output = new List<string>();
        bool createTable = head.StartsWith("CREATE TABLE");
        string viewTrigger = null;
        if (head.StartsWith("CREATE VIEW"))
            viewTrigger = ViewTrigger(tokens);
        if (tokens[0].Is("CREATE") && tokens.Take(5).Any(t => t.Is("INDEX")))
        {
            step.Sql = RenameIndex(tokens, Target(tokens.FindIndex(t => t.Is("INDEX")) + 1).Name);
            return step;
        }
        if (tokens[0].Is("DROP") && tokens[1].Is("INDEX"))
        {
            string table = tokens[tokens.FindIndex(t => t.Is("ON")) + 1 is int o && tokens[o].IsDbo ? o + 2 : o].Name;
            // IF EXISTS makes dropping a missing index succeed, where SQL Server fails with error
            // 3701.
            step.Sql = $"DROP INDEX IF EXISTS [{table}_{tokens[2].Name}]";
            return step;
        }

        var list = new List<Token>(tokens);
        if ((list[0].Is("INSERT") && !list[1].Is("INTO")) || (list[0].Is("DELETE") && !list[1].Is("FROM")))
            list.Insert(1, new Token(Kind.Word, list[0].Is("INSERT") ? "INTO" : "FROM"));
        RewriteTop(list);
        for (int i = 0; i < list.Count; i++)
        {
            Token t = list[i];
            Token next = i + 1 < list.Count ? list[i + 1] : null;
            if (t.IsDbo && next != null && next.Is("."))
            {
                i++;
                continue;
            }
            if (t.Is("sys") && next != null && next.Is(".") && i + 2 < list.Count && list[i + 2].Is("databases"))
            {
                output.Add(Databases());
                i += 2;
                continue;
            }
            if (t.Is("INFORMATION_SCHEMA") && next != null && next.Is(".") && i + 2 < list.Count && list[i + 2].Is("TABLES"))
            {
                // TABLE_CATALOG is missing, and every schema reads dbo.
                output.Add("(SELECT 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM sqlite_master WHERE type IN ('table', 'view'))");
                i += 2;
                continue;
            }
            if (t.Is("serverproperty") && next != null && next.Is("("))
            {
                // Any property other than EngineEdition gets the same fixed version string.
                output.Add(list[i + 2].Text.Equals("EngineEdition", StringComparison.OrdinalIgnoreCase) ? "3" : "'11.0.3128.0'");
                i += 3;
                continue;
            }
            if ((t.Is("scope_identity") || t.Is("@@IDENTITY")) && next != null && next.Is("("))
            {
                // Both SCOPE_IDENTITY() and @@IDENTITY become last_insert_rowid(), the rowid of
                // the last insert on this SQLite connection, so the two never differ here as they
                // can in SQL Server.
                output.Add("last_insert_rowid()");
                i += 2;
                continue;
            }
            if (t.Is("@@IDENTITY")) { output.Add("last_insert_rowid()"); continue; }
            // changes() counts only rows changed by the last INSERT, UPDATE or DELETE, so after a
            // SELECT it does not give the rows read, as @@ROWCOUNT does.
            if (t.Is("@@ROWCOUNT")) { output.Add("changes()"); continue; }
            if ((t.Is("getdate") || t.Is("sysdatetime") || t.Is("getutcdate")) && next != null && next.Is("("))
            {
                // All three become SQLite's CURRENT_TIMESTAMP, which is UTC text to whole seconds,
                // so GETDATE() gives UTC rather than the server's local time.
                output.Add("CURRENT_TIMESTAMP");
                i += 2;
                continue;
            }
            // Only a + next to a string literal becomes concatenation. A + between two string
            // columns or parameters stays arithmetic in SQLite.
            if (t.Is("+") && ((i > 0 && list[i - 1].Kind == Kind.String) || (next != null && next.Kind == Kind.String)))
            {
                output.Add("||");
                continue;
            }
            if (t.Is("max") && i > 0 && list[i - 1].Is("(") && next != null && next.Is(")") && (createTable || head.StartsWith("ALTER TABLE")))
            {
                output.Add("-1");
                continue;
            }
            if (createTable && (t.Is("CLUSTERED") || t.Is("NONCLUSTERED")))
                continue;
            if (createTable && t.Is("IDENTITY"))
            {
                // An identity column becomes SQLite's INTEGER rowid alias.
                int type = output.Count - 1;
                while (type > 0 && !(output[type].StartsWith("[") && output[type - 1].StartsWith("["))) type--;
                if (type > 0) output[type] = "INTEGER";
                if (next != null && next.Is("("))
                    i = list.FindIndex(i, x => x.Is(")"));
                continue;
            }
            output.Add(t.Kind switch
            {
                Kind.String => "'" + t.Text.Replace("'", "''") + "'",
                Kind.Hex => "X'" + (t.Text.Length % 2 == 1 ? "0" : "") + t.Text + "'",
                _ => t.Text
            });
        }
        string sql = Join(output);
        if (viewTrigger != null)
            sql += ";\n" + viewTrigger;
        step.Sql = sql;
        if (list[0].Is("SELECT"))
            step.Hints = Hints(Tokenize(sql));
        return step;
    }

    static string Join(IEnumerable<string> parts)
    {
        var sb = new StringBuilder();
        string previous = null;
        foreach (string p in parts)
        {
            if (previous != null && !(p == "." || previous == "." || p == "," || p == ")" || previous == "(" || (p == "(" && (char.IsLetter(previous[0]) || previous[0] == '[') && !IsKeyword(previous))))
                sb.Append(' ');
            sb.Append(p);
            previous = p;
        }
        return sb.ToString();
    }

    static bool IsKeyword(string word) => word.ToUpperInvariant() is "IN" or "AS" or "ON" or "VALUES" or "AND" or "OR" or "EXISTS" or "KEY" or "NOT" or "FROM" or "WHERE" or "THEN" or "ELSE" or "WHEN" or "SELECT";

    /// <summary>
    /// TOP (n) after SELECT becomes LIMIT n at the end of that SELECT's scope.
    /// </summary>
    static void RewriteTop(List<Token> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (!list[i].Is("TOP") || i == 0 || !(list[i - 1].Is("SELECT") || list[i - 1].Is("DISTINCT")))
                continue;
            int count = list[i + 1].Is("(") ? 3 : 1;
            string n = list[i + 1].Is("(") ? list[i + 2].Text : list[i + 1].Text;
            list.RemoveRange(i, count + 1);
            int depth = 0, end = list.Count;
            for (int j = i; j < list.Count; j++)
            {
                if (list[j].Is("(")) depth++;
                if (list[j].Is(")")) { if (depth == 0) { end = j; break; } depth--; }
            }
            list.Insert(end, new Token(Kind.Word, "LIMIT"));
            list.Insert(end + 1, new Token(Kind.Number, n));
        }
    }

    static string RenameIndex(List<Token> tokens, string index)
    {
        // SQLite index names are per database, SQL Server's per table.
        int on = tokens.FindIndex(t => t.Is("ON"));
        int tableAt = tokens[on + 1].IsDbo ? on + 3 : on + 1;
        string table = tokens[tableAt].Name;
        var columns = string.Join(" ", tokens.Skip(tableAt + 1).TakeWhile(t => !t.Is("WITH") && !t.Is("INCLUDE")).Select(t => t.Text));
        bool unique = tokens.Take(4).Any(t => t.Is("UNIQUE"));
        return $"CREATE {(unique ? "UNIQUE " : "")}INDEX IF NOT EXISTS [{table}_{index}] ON [{table}] {columns}";
    }

    /// <summary>
    /// A view over one table is updated as SQL Server updates it: each column of the view writes
    /// the table column it shows.
    /// </summary>
    static string ViewTrigger(List<Token> tokens)
    {
        string view = tokens[2].IsDbo ? tokens[4].Name : tokens[2].Name;
        int select = tokens.FindIndex(t => t.Is("SELECT"));
        int from = tokens.FindIndex(select, t => t.Is("FROM"));
        if (select < 0 || from < 0 || tokens.Skip(from).Any(t => t.Is("JOIN") || t.Is(",")))
            return null;
        int tableAt = tokens[from + 1].IsDbo ? from + 3 : from + 1;
        string table = tokens[tableAt].Name;
        var pairs = new List<(string Column, string Alias)>();
        var item = new List<Token>();
        foreach (Token t in tokens.Skip(select + 1).Take(from - select - 1).Append(new Token(Kind.Symbol, ",")))
        {
            if (!t.Is(",")) { item.Add(t); continue; }
            var names = item.Where(x => x.Kind is Kind.Word or Kind.Bracket && !x.Is("AS")).ToList();
            pairs.Add((names[0].Name, names[^1].Name));
            item.Clear();
        }
        string set = string.Join(", ", pairs.Select(p => $"[{p.Column}] = NEW.[{p.Alias}]"));
        string where = string.Join(" AND ", pairs.Select(p => $"[{p.Column}] IS OLD.[{p.Alias}]"));
        return $"CREATE TRIGGER [{view}_update] INSTEAD OF UPDATE ON [{view}] BEGIN UPDATE [{table}] SET {set} WHERE {where}; END";
    }

    static string Databases()
    {
        var names = Directory.GetFiles(Program.DataFolder, "*.db").Select(f => Path.GetFileNameWithoutExtension(f)).ToList();
        names.Add("master");
        // database_id is the name's position in this list, so IDs shift as files are added, and
        // master is the only system database listed.
        return "(" + string.Join(" UNION ALL ", names.Distinct().Select((n, i) => $"SELECT '{n.Replace("'", "''")}' AS name, {i + 1} AS database_id")) + ")";
    }

    /// <summary>
    /// Result types that SQLite cannot declare: CASTs and SCOPE_IDENTITY in the outer select list.
    /// </summary>
    static Dictionary<int, SqlType> Hints(List<Token> tokens)
    {
        var hints = new Dictionary<int, SqlType>();
        int depth = 0, column = 0;
        var item = new StringBuilder();
        void Close()
        {
            string text = item.ToString().ToLowerInvariant();
            // SCOPE_IDENTITY() is numeric in SQL Server, so its column is announced as DECIMAL.
            if (text.Contains("last_insert_rowid")) hints[column] = SqlType.Decimal;
            else if (Regex.IsMatch(text, @"as bit \)")) hints[column] = SqlType.Bit;
            else if (Regex.IsMatch(text, @"as (decimal|numeric)")) hints[column] = SqlType.Decimal;
            else if (Regex.IsMatch(text, @"as bigint \)")) hints[column] = SqlType.BigInt;
            else if (Regex.IsMatch(text, @"as int \)") || text.StartsWith("count")) hints[column] = SqlType.Int;
            column++;
            item.Clear();
        }
        foreach (Token t in tokens.Skip(1))
        {
            if (t.Is("(")) depth++;
            if (t.Is(")")) depth--;
            if (depth == 0 && (t.Is("FROM") || t.Is("LIMIT") || t.Is("ORDER"))) break;
            if (depth == 0 && t.Is(",")) { Close(); continue; }
            item.Append(t.Text).Append(' ');
        }
        Close();
        return hints;
    }

    public static (int, string) MapError(SqliteException ex)
    {
        string m = ex.Message;
        Match match;
        // Every SQLite UNIQUE failure, whether from a primary key or a unique index, is reported
        // as a PRIMARY KEY violation 2627 named after the table, where SQL Server reports a unique
        // index as 2601.
        if ((match = Regex.Match(m, @"UNIQUE constraint failed: (\w+)\.")).Success)
            return (2627, $"Violation of PRIMARY KEY constraint 'PK_dbo.{match.Groups[1].Value}'. Cannot insert duplicate key in object 'dbo.{match.Groups[1].Value}'.");
        if ((match = Regex.Match(m, @"no such table: ([\w.]+)")).Success)
            return (208, $"Invalid object name '{match.Groups[1].Value}'.");
        if ((match = Regex.Match(m, @"no such column: ([\w.]+)")).Success)
            return (207, $"Invalid column name '{match.Groups[1].Value}'.");
        if ((match = Regex.Match(m, @"NOT NULL constraint failed: (\w+)\.(\w+)")).Success)
            return (515, $"Cannot insert the value NULL into column '{match.Groups[2].Value}', table 'dbo.{match.Groups[1].Value}'; column does not allow nulls. INSERT fails.");
        if ((match = Regex.Match(m, @"(table|index|view|trigger) ([\w.]+) already exists")).Success)
            return (2714, $"There is already an object named '{match.Groups[2].Value}' in the database.");
        if (m.Contains("syntax error"))
            return (102, "Incorrect syntax: " + m);
        return (50000, m);
    }
}
