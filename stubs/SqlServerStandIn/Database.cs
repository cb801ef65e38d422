// One database of the SQL Server stand-in (see Program.cs): a SQLite file that runs the
// statements Translator rewrites, and answers with typed result sets.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public class Database
{
    public string Name { get; }
    readonly SqliteConnection connection;
    SqliteTransaction transaction;

    Database(string name)
    {
        Name = name;
        connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = FileOf(name), DefaultTimeout = 30 }.ToString());
        connection.Open();
        using var wal = connection.CreateCommand();
        wal.CommandText = "PRAGMA journal_mode=WAL;";
        wal.ExecuteNonQuery();
        // In this stub, db_id gives 1 for any database whose file exists and null otherwise,
        // unlike SQL Server, which gives each database its own id.
        connection.CreateFunction("db_id", (string database) => File.Exists(FileOf(database)) ? (int?)1 : null);
    }

    /// <summary>
    /// Database names compare without case, as SQL Server's do.
    /// </summary>
    public static string FileOf(string name) => Path.Combine(Program.DataFolder, name.ToLowerInvariant() + ".db");

    /// <summary>
    /// A database exists from its first use.
    /// </summary>
    public static Database Open(string name) => new Database(name);

    public void Release()
    {
        transaction?.Rollback();
        connection.Dispose();
    }

    /// <summary>
    /// A second Begin is ignored here, and one Commit ends the transaction. In SQL Server a nested
    /// BEGIN TRAN raises the transaction count, and only the outermost COMMIT commits.
    /// </summary>
    public void Begin() => transaction ??= connection.BeginTransaction();
    public void Commit() { transaction?.Commit(); transaction = null; }
    public void Rollback() { transaction?.Rollback(); transaction = null; }

    /// <summary>
    /// Runs a batch statement by statement, writing a result set or a row count for each; the
    /// first error ends the batch.
    /// </summary>
    public void Execute(string sql, Dictionary<string, object> parameters, TokenWriter w, bool rpc, Session session)
    {
        Program.Log("<< " + sql.Trim() + (parameters.Count > 0 ? "  [" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "]" : ""));
        byte done = rpc ? (byte)0xFF : (byte)0xFD;
        try
        {
            foreach (List<Token> whole in Translator.Split(sql))
            {
                List<Token> statement = whole;
                if (statement[0].Is("IF"))
                {
                    var (condition, then, otherwise) = Translator.SplitIf(statement);
                    var test = Translator.Translate(Translator.Tokenize("SELECT CASE WHEN " + string.Join(" ", condition.Select(Quote)) + " THEN 1 ELSE 0 END"));
                    using var command = Command(test.Sql, parameters);
                    statement = Convert.ToInt64(command.ExecuteScalar()) == 1 ? then : otherwise;
                    if (statement.Count == 0)
                        continue;
                }
                var step = Translator.Translate(statement);
                if (step.Error != null)
                {
                    w.Error(step.Error.Value.Number, 16, step.Error.Value.Message);
                    w.Done(0x02 | 0x01, 0, 0, done);
                    // Here the first error ends the whole batch, whereas SQL Server goes on to the
                    // next statement after many statement-level errors.
                    return;
                }
                if (step.UseDatabase != null)
                {
                    session.ChangeDatabase(step.UseDatabase, w);
                    w.Done(0x01, 0, 0, done);
                    continue;
                }
                if (step.Sql == null)
                {
                    w.Done(0x01, 0, 0, done);
                    continue;
                }
                Program.Log("   " + step.Sql);
                Run(step, parameters, w, done);
            }
        }
        catch (SqliteException ex)
        {
            var (number, message) = Translator.MapError(ex);
            Program.Log("!! " + message);
            w.Error(number, 16, message);
            w.Done(0x02 | 0x01, 0, 0, done);
        }
        finally
        {
            if (rpc)
            {
                w.ReturnStatus(0);
                w.Done(0, 0, 0, 0xFE);
            }
            else
            {
                w.Done(0, 0, 0);
            }
        }
    }

    static string Quote(Token t) => t.Kind switch
    {
        Kind.String => "N'" + t.Text.Replace("'", "''") + "'",
        Kind.Hex => "0x" + t.Text,
        _ => t.Text
    };

    SqliteCommand Command(string sql, Dictionary<string, object> parameters)
    {
        var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
        {
            if (sql.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                command.Parameters.AddWithValue(name, ToSqlite(value));
        }
        return command;
    }

    void Run(Translator.Step step, Dictionary<string, object> parameters, TokenWriter w, byte done)
    {
        long changesBefore = TotalChanges();
        using var command = Command(step.Sql, parameters);
        using var reader = command.ExecuteReader();
        if (reader.FieldCount == 0)
        {
            // SQLite leaves out the rows that a view's INSTEAD OF trigger writes; SQL Server counts
            // the rows updated through a view.
            long affected = reader.RecordsAffected > 0 ? reader.RecordsAffected : TotalChanges() - changesBefore;
            w.Done(0x10 | 0x01, 0xC3, affected, done);
            return;
        }
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var values = new object[reader.FieldCount];
            reader.GetValues(values);
            rows.Add(values);
        }
        var columns = new List<(string, SqlType)>();
        for (int i = 0; i < reader.FieldCount; i++)
        {
            string declared = null;
            try { declared = reader.GetDataTypeName(i); } catch (Exception) { }
            SqlType type = step.Hints.TryGetValue(i, out var hint) ? hint : TypeOf(declared, rows.Select(r => r[i]));
            columns.Add((reader.GetName(i), type));
            Program.Log($"   column {reader.GetName(i)}: {declared} -> {type}");
        }
        w.ColumnMetadata(columns);
        foreach (var row in rows)
            w.Row(columns, row);
        w.Done(0x10 | 0x01, 0xC1, rows.Count, done);
    }

    long TotalChanges()
    {
        using var command = Command("SELECT total_changes()", new Dictionary<string, object>());
        return Convert.ToInt64(command.ExecuteScalar());
    }

    static object ToSqlite(object value) => value switch
    {
        null => DBNull.Value,
        DateTime t => t.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture),
        bool b => b ? 1 : 0,
        decimal d => d == Math.Truncate(d) ? (object)(long)d : (double)d,
        Guid g => g.ToString(),
        _ => value
    };

    /// <summary>
    /// The SQL Server type of a result column from its declared type, else from its values.
    /// </summary>
    static SqlType TypeOf(string declared, IEnumerable<object> values)
    {
        // With no declared type, the first non-null value picks the type, and an empty or all-null
        // column reports int. SQL Server reports the declared type whatever the rows hold.
        if (declared is "INTEGER" or "TEXT" or "BLOB" or null)
        {
            // No declared type: SQLite names the storage class, so the values decide (REAL is
            // also what SQLite gives for a column declared real, which SQL Server reads as real).
            object first = values.FirstOrDefault(v => v is not DBNull);
            declared = first switch { long => "integer", double => "float", byte[] => "varbinary(max)", null => "int", _ => "nvarchar(max)" };
        }
        string d = (declared ?? "").Replace("[", "").Replace("]", "").ToLowerInvariant().Trim();
        string name = d.Split('(')[0].Trim();
        bool max = d.Contains("(-1)") || d.Contains("(max)") || !d.Contains('(');
        switch (name)
        {
            case "int": return SqlType.Int;
            case "integer":
                return values.All(v => v is DBNull || (Convert.ToInt64(v) >= int.MinValue && Convert.ToInt64(v) <= int.MaxValue)) ? SqlType.Int : SqlType.BigInt;
            case "tinyint": return SqlType.TinyInt;
            case "smallint": return SqlType.SmallInt;
            case "bigint": return SqlType.BigInt;
            case "bit": return SqlType.Bit;
            case "real": return SqlType.Real;
            case "float": return d.Contains("(24)") ? SqlType.Real : SqlType.Float;
            case "decimal": case "numeric": case "money": return SqlType.Decimal;
            case "datetime": case "smalldatetime": return SqlType.DateTime;
            case "datetime2": case "date": return SqlType.DateTime2;
            case "varbinary": case "binary": case "image": case "blob": case "rowversion": case "timestamp": return SqlType.VarBinaryMax;
            case "nvarchar": case "varchar": case "nchar": case "char": case "text": case "ntext":
                return max && name != "char" && name != "nchar" || values.Any(v => v is string s && s.Length > 4000) ? SqlType.NVarCharMax : SqlType.NVarChar;
        }
        return values.Any(v => v is string s && s.Length > 4000) ? SqlType.NVarCharMax : SqlType.NVarChar;
    }
}
