// Stand-in for the maker's framework (B3.CQRS.Core.EventStore): a working event store on MariaDB,
// written from how Inventory.Core calls it. Not the maker's code.
using B3.Common.Logging;
using B3.Common.Tenancy;
using B3.CQRS.Core.Base;
using B3.Data.MySQL.Repositories;
using MySqlConnector;
using Newtonsoft.Json;

namespace B3.CQRS.Core.EventStore
{
    /// <summary>One stored event as data: its type name, its properties by name, and its position in its stream (from 1).</summary>
    public class RawEvent
    {
        public Guid ID { get; set; }
        public string EventName { get; set; }
        public DateTime Created { get; set; }
        public string CreatedBy { get; set; }
        public IDictionary<string, object> Data { get; set; }
        public long EventNumber { get; set; }
    }

    public interface IEventStore
    {
        Task<IEnumerable<RawEvent>> LoadRawEventsFor<TAggregate>(Guid aggregateID, string tenantCode, CancellationToken ct);
        Task DeleteAggregate<TAggregate>(Guid aggregateID, string tenantCode);
        Task<IEnumerable<DomainEvent>> LoadEventsFor<TAggregate>(Guid aggregateID, string tenantCode, CancellationToken ct);
        Task SaveEvents(Type aggregateType, Guid aggregateID, IEnumerable<DomainEvent> events, string tenantCode);
    }

    public interface IEventStoreFactory
    {
        Task<IEventStore> Create(string tenantCode, string tag, IErrorLogger errorLogger, bool flag = false);
    }

    /// <summary>Gives the event store of a tenant's database, as the tenant catalog names it.</summary>
    public class MySQLEventStoreFactory(ITenantCatalog tenantCatalog) : IEventStoreFactory
    {
        public async Task<IEventStore> Create(string tenantCode, string tag, IErrorLogger errorLogger, bool flag = false)
        {
            var configuration = await tenantCatalog.GetDataStoreConfiguration(tenantCode, tag);
            return new MySQLEventStore(configuration.ConnectionString);
        }
    }

    /// <summary>Keeps every aggregate's events, in order, in one table of the tenant's database.</summary>
    public class MySQLEventStore(string connectionString) : IEventStore
    {
        private const string CreateTableSql =
            "CREATE TABLE IF NOT EXISTS `Events` (" +
            "`Position` BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY, `AggregateID` CHAR(36) NOT NULL, " +
            "`AggregateType` VARCHAR(255) NOT NULL, `EventNumber` BIGINT NOT NULL, `EventID` CHAR(36) NOT NULL, " +
            "`EventName` VARCHAR(255) NOT NULL, `EventType` VARCHAR(1024) NOT NULL, `Created` DATETIME(6) NOT NULL, " +
            "`CreatedBy` TEXT NULL, `Data` LONGTEXT NOT NULL, UNIQUE KEY `AggregateEvent` (`AggregateID`, `EventNumber`))";

        public async Task SaveEvents(Type aggregateType, Guid aggregateID, IEnumerable<DomainEvent> events, string tenantCode)
        {
            await using var connection = await Open();
            await using var transaction = await connection.BeginTransactionAsync();
            var last = new MySqlCommand("SELECT COALESCE(MAX(`EventNumber`), 0) FROM `Events` WHERE `AggregateID` = @id FOR UPDATE", connection, transaction);
            last.Parameters.AddWithValue("@id", aggregateID.ToString());
            var eventNumber = Convert.ToInt64(await last.ExecuteScalarAsync());
            foreach (var e in events)
            {
                var insert = new MySqlCommand(
                    "INSERT INTO `Events` (`AggregateID`, `AggregateType`, `EventNumber`, `EventID`, `EventName`, `EventType`, `Created`, `CreatedBy`, `Data`) " +
                    "VALUES (@id, @type, @number, @eventID, @name, @eventType, @created, @createdBy, @data)", connection, transaction);
                insert.Parameters.AddWithValue("@id", aggregateID.ToString());
                insert.Parameters.AddWithValue("@type", aggregateType.FullName);
                insert.Parameters.AddWithValue("@number", ++eventNumber);
                insert.Parameters.AddWithValue("@eventID", e.ID.ToString());
                insert.Parameters.AddWithValue("@name", e.GetType().Name);
                insert.Parameters.AddWithValue("@eventType", e.GetType().AssemblyQualifiedName);
                insert.Parameters.AddWithValue("@created", e.Created);
                insert.Parameters.AddWithValue("@createdBy", e.CreatedBy);
                insert.Parameters.AddWithValue("@data", JsonConvert.SerializeObject(e, StandInJson.Settings));
                await insert.ExecuteNonQueryAsync();
            }
            await transaction.CommitAsync();
        }

        public async Task<IEnumerable<DomainEvent>> LoadEventsFor<TAggregate>(Guid aggregateID, string tenantCode, CancellationToken ct)
        {
            var events = new List<DomainEvent>();
            await using var connection = await Open();
            await using var reader = await Select<TAggregate>(connection, "`EventType`, `Data`", aggregateID).ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                events.Add((DomainEvent)JsonConvert.DeserializeObject(reader.GetString(1), Type.GetType(reader.GetString(0), true), StandInJson.Settings));
            }
            return events;
        }

        public async Task<IEnumerable<RawEvent>> LoadRawEventsFor<TAggregate>(Guid aggregateID, string tenantCode, CancellationToken ct)
        {
            var events = new List<RawEvent>();
            await using var connection = await Open();
            await using var reader = await Select<TAggregate>(connection, "`EventID`, `EventName`, `Created`, `CreatedBy`, `Data`, `EventNumber`", aggregateID).ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                events.Add(new RawEvent
                {
                    ID = reader.GetGuid(0),
                    EventName = reader.GetString(1),
                    Created = DateTime.SpecifyKind(reader.GetDateTime(2), DateTimeKind.Utc),
                    CreatedBy = reader.IsDBNull(3) ? null : reader.GetString(3),
                    Data = JsonConvert.DeserializeObject<Dictionary<string, object>>(reader.GetString(4), StandInJson.Settings),
                    EventNumber = reader.GetInt64(5)
                });
            }
            return events;
        }

        public async Task DeleteAggregate<TAggregate>(Guid aggregateID, string tenantCode)
        {
            await using var connection = await Open();
            var delete = new MySqlCommand("DELETE FROM `Events` WHERE `AggregateID` = @id AND `AggregateType` = @type", connection);
            delete.Parameters.AddWithValue("@id", aggregateID.ToString());
            delete.Parameters.AddWithValue("@type", typeof(TAggregate).FullName);
            await delete.ExecuteNonQueryAsync();
        }

        private static MySqlCommand Select<TAggregate>(MySqlConnection connection, string columns, Guid aggregateID)
        {
            var select = new MySqlCommand($"SELECT {columns} FROM `Events` WHERE `AggregateID` = @id AND `AggregateType` = @type ORDER BY `EventNumber`", connection);
            select.Parameters.AddWithValue("@id", aggregateID.ToString());
            select.Parameters.AddWithValue("@type", typeof(TAggregate).FullName);
            return select;
        }

        private Task<MySqlConnection> Open() => StandInDatabase.Open(connectionString, "Events", CreateTableSql);
    }
}
