// Stands in for the company back end's database: the seed file loaded into SQLite, rows read out in the shapes the app parses.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

sealed class Db
{
    private readonly SqliteConnection conn;
    private readonly string path;

    public Db(string path, string seedPath)
    {
        this.path = Path.GetFullPath(path);
        var fresh = !File.Exists(this.path);
        Directory.CreateDirectory(Path.GetDirectoryName(this.path));
        conn = new SqliteConnection("Data Source=" + this.path);
        conn.Open();
        if (fresh)
        {
            Load((JObject)Parse(File.ReadAllText(seedPath)));
        }
    }

    // Every seed array becomes a table; each row gets a row version from one counter shared by all tables.
    private void Load(JObject seed)
    {
        Exec("BEGIN");
        Exec("CREATE TABLE Seq (Value INTEGER)");
        Exec("INSERT INTO Seq VALUES (0)");
        Exec("CREATE TABLE DeviceMark (DeviceId TEXT, UserId TEXT, TableName TEXT, Mark INTEGER)");
        Exec("CREATE TABLE Pushed (DeviceId TEXT, Mark INTEGER)");
        Exec("CREATE TABLE Submission (FormId INTEGER PRIMARY KEY AUTOINCREMENT, UserName TEXT, MobileId INTEGER, DateCreatedMobile TEXT, Token TEXT, EntityId INTEGER, EntityType TEXT, IsFinalized BOOLEAN, Payload TEXT)");
        Exec("CREATE TABLE SubmissionCategory (WebCategoryId INTEGER PRIMARY KEY AUTOINCREMENT, FormId INTEGER, MobileCategoryId INTEGER, OriginalCategoryId INTEGER, Name TEXT, Token TEXT)");
        Exec("CREATE TABLE SubmissionAnswer (FormId INTEGER, WebCategoryId INTEGER, QuestionId INTEGER, Token TEXT, Question TEXT, AnswerValueType TEXT, AnswerValue TEXT)");
        Exec("CREATE TABLE SubmissionFile (FormId INTEGER, WebCategoryId INTEGER, MobileQuestionId INTEGER, QuestionId INTEGER, AnswerValueType TEXT, FileCount INTEGER, Finalize BOOLEAN, Data TEXT, UNIQUE (FormId, MobileQuestionId, FileCount, Finalize) ON CONFLICT REPLACE)");
        foreach (var table in seed.Properties().Where(p => p.Value is JArray))
        {
            var rows = table.Value.Children<JObject>().ToList();
            var columns = rows.SelectMany(r => r.Properties()).GroupBy(p => p.Name)
                .Select(g => Q(g.Key) + " " + Type(g.Select(p => p.Value).FirstOrDefault(v => v.Type != JTokenType.Null))).Append("RwVersion INTEGER");
            Exec($"CREATE TABLE {Q(table.Name)} ({string.Join(", ", columns)})");
            foreach (var row in rows)
            {
                Insert(table.Name, row.Properties().Select(p => (p.Name, Value(p.Value))).Append(("RwVersion", NextRv())));
            }
        }
        Exec("COMMIT");
    }

    public static JToken Parse(string json) => JToken.ReadFrom(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None });

    public static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    private static string Type(JToken value) => value?.Type switch
    {
        JTokenType.Boolean => "BOOLEAN",
        JTokenType.Integer => "INTEGER",
        JTokenType.Float => "REAL",
        null => "",
        _ => "TEXT"
    };

    private static object Value(JToken value) => value switch
    {
        JObject or JArray => value.ToString(Formatting.None),
        JValue v => v.Value,
        _ => null
    };

    private SqliteCommand Cmd(string sql, object[] args)
    {
        var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        for (var i = 0; i < args.Length; i++)
        {
            cmd.Parameters.AddWithValue("$" + i, args[i] ?? DBNull.Value);
        }
        return cmd;
    }

    public int Exec(string sql, params object[] args)
    {
        using var cmd = Cmd(sql, args);
        return cmd.ExecuteNonQuery();
    }

    public object Scalar(string sql, params object[] args)
    {
        using var cmd = Cmd(sql, args);
        var value = cmd.ExecuteScalar();
        return value is DBNull ? null : value;
    }

    public List<Dictionary<string, object>> Query(string sql, params object[] args)
    {
        using var cmd = Cmd(sql, args);
        return Read(cmd, false);
    }

    public List<Dictionary<string, object>> Raw(string sql, params object[] args)
    {
        using var cmd = Cmd(sql, args);
        return Read(cmd, true);
    }

    // Row versions go out as base64 of 8 little-endian bytes (the client's byte[]), BOOLEAN columns as true/false.
    private static List<Dictionary<string, object>> Read(SqliteCommand cmd, bool raw)
    {
        var rows = new List<Dictionary<string, object>>();
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            var row = new Dictionary<string, object>();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                var name = reader.GetName(i);
                var value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                if (!raw && value is long n && name.EndsWith("RwVersion", StringComparison.OrdinalIgnoreCase))
                {
                    value = Convert.ToBase64String(BitConverter.GetBytes(n));
                }
                else if (!raw && value != null && reader.GetDataTypeName(i) == "BOOLEAN")
                {
                    value = Convert.ToInt64(value) != 0;
                }
                row[name] = value;
            }
            rows.Add(row);
        }
        return rows;
    }

    public long NextRv() => (long)Scalar("UPDATE Seq SET Value = Value + 1 RETURNING Value");

    public bool HasTable(string name) => name != null && Scalar("SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = $0", name) != null;

    public List<Dictionary<string, object>> Since(string table, long rowVersion) =>
        Query($"SELECT * FROM {Q(table)} WHERE RwVersion > $0 ORDER BY RwVersion", rowVersion);

    public string Lowest(string table) =>
        Convert.ToBase64String(BitConverter.GetBytes((long)Scalar($"SELECT COALESCE(MIN(RwVersion) - 1, 0) FROM {Q(table)}")));

    private void Insert(string table, IEnumerable<(string Name, object Value)> values)
    {
        var list = values.ToList();
        Exec($"INSERT INTO {Q(table)} ({string.Join(", ", list.Select(v => Q(v.Name)))}) VALUES ({string.Join(", ", list.Select((v, i) => "$" + i))})",
            list.Select(v => v.Value).ToArray());
    }

    // Writes a row pushed by a device under a new row version; properties the table lacks become columns.
    public long Upsert(string table, string key, JObject row)
    {
        var columns = Query($"SELECT name FROM pragma_table_info($0)", table).Select(c => (string)c["name"]).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var props = row.Properties().Where(p => p.Name != "Id" && p.Name != "RwVersion").ToList();
        foreach (var p in props.Where(p => !columns.Contains(p.Name)))
        {
            Exec($"ALTER TABLE {Q(table)} ADD COLUMN {Q(p.Name)} {Type(p.Value.Type == JTokenType.Null ? null : p.Value)}");
        }
        var values = props.Select(p => (Name: p.Name, Value: Value(p.Value))).Append(("RwVersion", NextRv())).ToList();
        var set = string.Join(", ", values.Select((v, i) => $"{Q(v.Name)} = ${i}"));
        if (Exec($"UPDATE {Q(table)} SET {set} WHERE {Q(key)} = ${values.Count}", values.Select(v => v.Value).Append(Value(row[key])).ToArray()) == 0)
        {
            Insert(table, values);
        }
        return (long)values.Last().Value;
    }

    public string User(string authorization)
    {
        if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        string[] pair;
        try
        {
            pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim())).Split(':', 2);
        }
        catch (FormatException)
        {
            return null;
        }
        return pair.Length < 2 ? null : (string)Scalar("SELECT a.UserName FROM Account a JOIN SystemUser u ON u.UserName = a.UserName COLLATE NOCASE " +
            "WHERE a.UserName = $0 COLLATE NOCASE AND a.Password = $1 AND u.IsActive", pair[0], pair[1]);
    }

    // The client's SQL runs on a read-only connection; EXEC names a stored procedure this back end knows.
    public List<Dictionary<string, object>> RunQuery(string sql)
    {
        var exec = Regex.Match(sql, @"^\s*EXEC\s+\[?(\w+)\]?\s*;?\s*$", RegexOptions.IgnoreCase);
        if (exec.Success)
        {
            sql = exec.Groups[1].Value.Equals("GetQuestionTableListMaxRwVersion", StringComparison.OrdinalIgnoreCase)
                ? string.Join(" UNION ALL ", DataTables().Select(t => $"SELECT '{t}' AS TableName, COALESCE(MAX(RwVersion), 0) AS MaxRwVersion FROM {Q(t)}"))
                : throw new InvalidOperationException("Unknown procedure " + exec.Groups[1].Value);
        }
        if (Regex.IsMatch(sql, @"\bAccount\b", RegexOptions.IgnoreCase))
        {
            throw new InvalidOperationException("Access to Account is denied");
        }
        using var readOnly = new SqliteConnection($"Data Source={path};Mode=ReadOnly");
        readOnly.Open();
        using var cmd = readOnly.CreateCommand();
        cmd.CommandText = sql;
        return Read(cmd, false);
    }

    private IEnumerable<string> DataTables() => Query("SELECT m.name FROM sqlite_master m WHERE m.type = 'table' AND m.name NOT IN ('Account', 'Client') " +
        "AND EXISTS (SELECT 1 FROM pragma_table_info(m.name) WHERE name = 'RwVersion')").Select(r => (string)r["name"]);

    public static string Literal(object value) => value switch
    {
        null => "NULL",
        string s => "'" + s.Replace("'", "''") + "'",
        bool b => b ? "1" : "0",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => "'" + value.ToString().Replace("'", "''") + "'"
    };
}
