// Stand-in for the maker's framework (B3.Data.MySQL.Repositories): a working repository on MariaDB
// through MySqlConnector, written from how Inventory.Core calls it. Not the maker's code.
using System.Collections.Concurrent;
using System.Reflection;
using B3.Common.Logging;
using B3.Data.Core;
using B3.Data.Core.DapperContrib;
using B3.Data.Core.Repositories;
using Humanizer;
using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NodaTime;
using NodaTime.Serialization.JsonNet;

namespace B3.Data.MySQL.Repositories
{
    /// <summary>The JSON settings of the stand-in: Newtonsoft.Json with NodaTime's converters.</summary>
    public static class StandInJson
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            FloatParseHandling = FloatParseHandling.Decimal
        }.ConfigureForNodaTime(DateTimeZoneProviders.Tzdb);

        public static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);
    }

    /// <summary>Opens connections, making a table on its first use in a database where it is missing.</summary>
    internal static class StandInDatabase
    {
        private static readonly ConcurrentDictionary<string, bool> MadeTables = new();

        public static async Task<MySqlConnection> Open(string connectionString, string table, string createTableSql)
        {
            var connection = new MySqlConnection(connectionString);
            await connection.OpenAsync();
            if (!MadeTables.ContainsKey($"{connectionString}|{table}"))
            {
                await new MySqlCommand(createTableSql, connection).ExecuteNonQueryAsync();
                MadeTables[$"{connectionString}|{table}"] = true;
            }
            return connection;
        }
    }

    /// <summary>
    /// One table per entity type, named by the plural of the type's name, with one column per public
    /// settable property (ColumnMap's name where given) and FriendlyID. Rows come back through
    /// Newtonsoft.Json. Values always go in as parameters.
    /// </summary>
    public class MySQLRepository<TEntity, TEntityIdentifier> : IEntityRepository<TEntity, TEntityIdentifier>
        where TEntity : PersistableEntity
    {
        private record Column(string Name, PropertyInfo Property, string SqlType);

        private static readonly string Table = typeof(TEntity).Name.Pluralize();
        private static readonly Column[] Columns = typeof(TEntity).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<JsonIgnoreAttribute>() == null)
            .Select(p => new Column(p.GetCustomAttribute<ColumnMapAttribute>()?.ColumnName ?? p.Name, p, SqlType(p.PropertyType)))
            .ToArray();
        private static readonly string CreateTableSql =
            $"CREATE TABLE IF NOT EXISTS {Quote(Table)} (" +
            string.Join(", ", Columns.Select(c => $"{Quote(c.Name)} {(c.Name == "_id" ? "CHAR(36) NOT NULL PRIMARY KEY" : c.SqlType)}")) +
            ", `FriendlyID` VARCHAR(768) NULL, INDEX (`FriendlyID`))";

        private readonly string _connectionString;
        private readonly IErrorLogger _errorLogger;

        public MySQLRepository(string connectionString, IErrorLogger errorLogger, bool flag)
        {
            _connectionString = connectionString;
            _errorLogger = errorLogger;
        }

        public async Task<TEntity> GetByID(TEntityIdentifier id) => (await Query("`_id` = @p0", [id])).FirstOrDefault();

        public Task<IEnumerable<TEntity>> GetAll() => Query("TRUE", []);

        public Task<IEnumerable<TEntity>> GetBy(string column, object value, bool flag = true) =>
            Query(value is null ? $"{ColumnName(column)} IS NULL" : $"{ColumnName(column)} = @p0", [value]);

        public Task<IEnumerable<TEntity>> GetBy(Tuple<string, object>[] conditions, string op) =>
            Query(Conditions(conditions, op), conditions.Select(c => c.Item2).ToArray());

        public Task<IEnumerable<TEntity>> GetBy(DateTime from, DateTime to, string dateColumn) =>
            Query($"{ColumnName(dateColumn)} BETWEEN @p0 AND @p1", [from, to]);

        public Task<IEnumerable<TEntity>> GetBy(Tuple<string, object>[] conditions, DateTime from, DateTime to, string dateColumn, string op) =>
            Query($"{Conditions(conditions, op)} AND {ColumnName(dateColumn)} BETWEEN @p{conditions.Length} AND @p{conditions.Length + 1}",
                conditions.Select(c => c.Item2).Append(from).Append(to).ToArray());

        public async Task<TEntity> GetByFriendlyID(string friendlyID, bool flag = true) =>
            (await Query("`FriendlyID` = @p0 LIMIT 1", [friendlyID])).FirstOrDefault();

        public Task Create(TEntity entity) => Write("INSERT INTO", entity);

        public Task Upsert(TEntity entity) => Write("REPLACE INTO", entity);

        public async Task Update(TEntity entity)
        {
            var assignments = string.Join(", ", Columns.Select((c, i) => $"{Quote(c.Name)} = @p{i}").Append($"`FriendlyID` = @p{Columns.Length}"));
            await Execute($"UPDATE {Quote(Table)} SET {assignments} WHERE `_id` = @p{Columns.Length + 1}",
                Columns.Select(c => c.Property.GetValue(entity)).Append(entity.FriendlyID).Append(entity._id).ToArray());
        }

        public Task Delete(TEntityIdentifier id) => Execute($"DELETE FROM {Quote(Table)} WHERE `_id` = @p0", [id]);

        public Task DeleteBy(string column, object value) =>
            Execute(value is null ? $"DELETE FROM {Quote(Table)} WHERE {ColumnName(column)} IS NULL" : $"DELETE FROM {Quote(Table)} WHERE {ColumnName(column)} = @p0", [value]);

        private Task Write(string verb, TEntity entity) =>
            Execute($"{verb} {Quote(Table)} ({string.Join(", ", Columns.Select(c => Quote(c.Name)))}, `FriendlyID`) " +
                    $"VALUES ({string.Join(", ", Columns.Select((_, i) => $"@p{i}"))}, @p{Columns.Length})",
                Columns.Select(c => c.Property.GetValue(entity)).Append(entity.FriendlyID).ToArray());

        private async Task<IEnumerable<TEntity>> Query(string where, object[] values)
        {
            await using var connection = await StandInDatabase.Open(_connectionString, Table, CreateTableSql);
            await using var reader = await Command(connection, $"SELECT {string.Join(", ", Columns.Select(c => Quote(c.Name)))} FROM {Quote(Table)} WHERE {where}", values).ExecuteReaderAsync();
            var entities = new List<TEntity>();
            while (await reader.ReadAsync())
            {
                var row = new JObject();
                for (var i = 0; i < Columns.Length; i++)
                {
                    row[Columns[i].Property.Name] = ReadValue(Columns[i], reader.IsDBNull(i) ? null : reader.GetValue(i));
                }
                entities.Add(row.ToObject<TEntity>(StandInJson.Serializer));
            }
            return entities;
        }

        private async Task Execute(string sql, object[] values)
        {
            await using var connection = await StandInDatabase.Open(_connectionString, Table, CreateTableSql);
            await Command(connection, sql, values).ExecuteNonQueryAsync();
        }

        private static MySqlCommand Command(MySqlConnection connection, string sql, object[] values)
        {
            var command = new MySqlCommand(sql, connection);
            for (var i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue($"@p{i}", DbValue(values[i]));
            }
            return command;
        }

        /// <summary>Simple values go in as they are; anything else as its JSON (a LocalDate as its ISO text).</summary>
        private static object DbValue(object value) => value switch
        {
            null => DBNull.Value,
            string or bool or int or long or decimal or double or DateTime => value,
            Guid guid => guid.ToString(),
            Enum => Convert.ToInt32(value),
            _ => JToken.FromObject(value, StandInJson.Serializer) is JValue { Value: var simple } ? simple : JsonConvert.SerializeObject(value, StandInJson.Settings)
        };

        private static JToken ReadValue(Column column, object value) => value switch
        {
            null => JValue.CreateNull(),
            DateTime dateTime => new JValue(DateTime.SpecifyKind(dateTime, DateTimeKind.Utc)),
            decimal number => new JValue(number / 1.000000000000000000000000000000000m),
            string text when IsStoredJson(column, text) => JToken.Parse(text),
            _ => JToken.FromObject(value)
        };

        /// <summary>Text of a list or object property, other than those that read their own text through a converter.</summary>
        private static bool IsStoredJson(Column column, string text) =>
            column.Property.PropertyType != typeof(string) && column.Property.GetCustomAttribute<JsonConverterAttribute>() == null
            && (text.StartsWith('[') || text.StartsWith('{'));

        private static string SqlType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(Guid)) return "CHAR(36) NULL";
            if (type == typeof(bool)) return "TINYINT(1) NULL";
            if (type == typeof(int) || type.IsEnum) return "INT NULL";
            if (type == typeof(long)) return "BIGINT NULL";
            if (type == typeof(decimal)) return "DECIMAL(38,10) NULL";
            if (type == typeof(double)) return "DOUBLE NULL";
            if (type == typeof(DateTime)) return "DATETIME(6) NULL";
            return "LONGTEXT NULL";
        }

        private static string Conditions(Tuple<string, object>[] conditions, string op)
        {
            if (op != "OR" && op != "AND")
            {
                throw new ArgumentException($"Unknown operator '{op}'.", nameof(op));
            }
            return "(" + string.Join($" {op} ", conditions.Select((c, i) => $"{ColumnName(c.Item1)} = @p{i}")) + ")";
        }

        private static string ColumnName(string name) =>
            name == "FriendlyID" ? "`FriendlyID`"
            : Quote(Columns.FirstOrDefault(c => c.Property.Name == name || c.Name == name)?.Name
                ?? throw new ArgumentException($"'{name}' is no column of {Table}.", nameof(name)));

        private static string Quote(string name) => $"`{name.Replace("`", "``")}`";
    }
}
