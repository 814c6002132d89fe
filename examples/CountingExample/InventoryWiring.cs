/*
 * Builds every object an Inventory.Core caller needs, over one database server that holds a
 * separate database for each tenant. The constructor works in dependency order. First come the
 * tenant catalog and the event store factory on it. Next come the query handlers, then the command
 * sender with its write handlers, special operations and name-uniqueness policy. Last come the
 * counting service and the anomaly-detection pieces, each taking objects made in earlier steps.
 * Every repository comes from Repositories, which makes a new cache object on each call over the
 * one shared catalog and logger. TenantCatalog turns a tenant code into a connection string and
 * can create or drop that tenant's database, and ConsoleErrorLogger sends errors and warnings to
 * standard error.
 */
using B3.Common.Logging;
using B3.Common.Tenancy;
using B3.CQRS.Core.CQRS;
using B3.CQRS.Core.EventStore;
using B3.Data.Core;
using Inventory.Core;
using Inventory.Core.AnomalyDetection.Detectors;
using Inventory.Core.AnomalyDetection.Implementation;
using Inventory.Core.AnomalyDetection.ReadModel;
using Inventory.Core.AnomalyDetection.ReadModel.QueryHandlers;
using Inventory.Core.AnomalyDetection.ReadModel.WriteHandlers;
using Inventory.Core.Domain.InventoryItem.Policies;
using Inventory.Core.Domain.InventoryItem.ReadModel;
using Inventory.Core.Domain.InventoryItem.ReadModel.QueryHandlers;
using Inventory.Core.Domain.InventoryItem.ReadModel.WriteHandlers;
using Inventory.Core.Domain.Location.ReadModel;
using Inventory.Core.Domain.Location.ReadModel.WriteHandlers;
using Inventory.Core.Domain.ProcessManagers;
using Inventory.Core.Domain.Services;
using Inventory.Core.Domain.VendorOrder.ReadModel;
using Inventory.Core.Domain.VendorOrder.ReadModel.QueryHandlers;
using Inventory.Core.Domain.VendorOrder.ReadModel.WriteHandlers;
using MySqlConnector;

namespace CountingExample;

/// <summary>
/// The caller's part: a tenant catalog over one MariaDB server (a database per tenant), and
/// Inventory.Core's handlers, policy and services joined as its callers join them.
/// </summary>
public class InventoryWiring
{
    public TenantCatalog Catalog { get; }
    public IErrorLogger Logger { get; }
    public IEventStoreFactory EventStoreFactory { get; }
    /// <summary>
    /// The value stored is whatever the last Register call in the constructor's chain returns.
    /// </summary>
    public CommandSender CommandSender { get; }
    public IInventoryItemTypeQueryHandler InventoryItemTypes { get; }
    public CurrentStockQueryHandler CurrentStocks { get; }
    public InventoryItemCountHistoryQueryHandler CountHistories { get; }
    public InventoryTemporaryItemLastCountAtLocationQueryHandler TemporaryCounts { get; }
    public VendorOrderRecordQueryHandler VendorOrders { get; }
    /// <summary>
    /// Built from the VendorOrders and InventoryItemTypes instances exposed here, so it reads
    /// through those same handlers.
    /// </summary>
    public VendorOrderReportQuery VendorOrderReports { get; }
    /// <summary>
    /// This one instance is both registered with CommandSender and exposed here, so writes
    /// dispatched by commands and direct calls go through the same handler.
    /// </summary>
    public InventoryItemTypeWriteHandler InventoryItemTypeWriter { get; }
    public DetectedAnomalyQueryHandler Anomalies { get; }
    public DetectedAnomalyWriteHandler AnomalyWriter { get; }
    public AnomalyDetectionBaselineQueryHandler Baselines { get; }
    public AnomalyDetectionBaselineWriteHandler BaselineWriter { get; }
    public CountingDomainService CountingService { get; }
    public EventStoreStreamReader EventStreamReader { get; }
    public DetectorOrchestrator DetectorOrchestrator { get; }
    public AnomalyDetectionEngine AnomalyEngine { get; }

    /// <summary>
    /// Passing no connection string, or null, falls back to ServerConnectionStringSetting; the
    /// string needs no database name, since the catalog sets one per tenant.
    /// </summary>
    public InventoryWiring(IErrorLogger logger, string serverConnectionString = null)
    {
        Logger = logger;
        // Only null falls back; an empty or partial string is passed on as given.
        Catalog = new TenantCatalog(serverConnectionString ?? TenantCatalog.ServerConnectionStringSetting);
        // The factory shares the catalog with every repository made below, so all of them resolve
        // a tenant through the same mapping.
        EventStoreFactory = new MySQLEventStoreFactory(Catalog);

        // The query handlers are made before the command sender because later steps take them:
        // InventoryItemTypes feeds the report query, the name-uniqueness policy and the event
        // stream reader.
        InventoryItemTypes = new InventoryItemTypeQueryHandler(Repositories<InventoryItemType>());
        CurrentStocks = new CurrentStockQueryHandler(Repositories<CurrentStock>());
        CountHistories = new InventoryItemCountHistoryQueryHandler(Repositories<InventoryItemCountHistory>());
        TemporaryCounts = new InventoryTemporaryItemLastCountAtLocationQueryHandler(Repositories<InventoryTemporaryItemLastCountAtLocation>());
        VendorOrders = new VendorOrderRecordQueryHandler(Repositories<VendorOrderRecord>());
        VendorOrderReports = new VendorOrderReportQuery(VendorOrders, InventoryItemTypes);
        InventoryItemTypeWriter = new InventoryItemTypeWriteHandler(Repositories<InventoryItemType>(), EventStoreFactory, logger);

        // Register returns a CommandSender, which lets the registrations chain; the write handlers
        // each get their own repository cache but share the event store factory and logger.
        CommandSender = new CommandSender(EventStoreFactory, logger)
            .Register(new LocationRecordWriteHandler(Repositories<LocationRecord>(), EventStoreFactory, logger))
            .Register(InventoryItemTypeWriter)
            .Register(new CurrentStockWriteHandler(Repositories<CurrentStock>(), EventStoreFactory, logger))
            .Register(new InventoryItemCountHistoryWriteHandler(Repositories<InventoryItemCountHistory>(), EventStoreFactory, logger))
            .Register(new InventoryTemporaryItemLastCountAtLocationWriteHandler(Repositories<InventoryTemporaryItemLastCountAtLocation>(), EventStoreFactory, logger))
            .Register(new VendorOrderRecordWriteHandler(Repositories<VendorOrderRecord>(), EventStoreFactory, logger))
            .Register(new InventoryItemSpecialOperations(EventStoreFactory, logger))
            .Register(new InventoryItemNameUniquenessPolicy(InventoryItemTypes));

        // The counting service sends its commands through the CommandSender built above, so they
        // reach the handlers and policy registered there.
        CountingService = new CountingDomainService(logger, CommandSender,
            Repositories<CurrentStock>(), Repositories<InventoryTemporaryItemLastCountAtLocation>(),
            Repositories<VendorOrderRecord>(), Repositories<LocationRecord>());

        Anomalies = new DetectedAnomalyQueryHandler(Repositories<DetectedAnomaly>());
        AnomalyWriter = new DetectedAnomalyWriteHandler(Repositories<DetectedAnomaly>(), logger);
        Baselines = new AnomalyDetectionBaselineQueryHandler(Repositories<AnomalyDetectionBaseline>());
        BaselineWriter = new AnomalyDetectionBaselineWriteHandler(Repositories<AnomalyDetectionBaseline>(), logger);
        // Reads events through the same factory the command sender writes through, and is given
        // InventoryItemTypes to look up item types.
        EventStreamReader = new EventStoreStreamReader(EventStoreFactory, logger, InventoryItemTypes);
        // Detectors are registered before the orchestrator is handed to the engine; the tests read
        // an anomaly's AnomalyType as the detector's class name, such as DuplicateCountDetector.
        DetectorOrchestrator = new DetectorOrchestrator(logger);
        DetectorOrchestrator.RegisterDetector(new DuplicateCountDetector());
        DetectorOrchestrator.RegisterDetector(new InventoryDropDetector());
        DetectorOrchestrator.RegisterDetector(new StatisticalOutlierDetector());
        DetectorOrchestrator.RegisterDetector(new UnusualTimePatternDetector());
        // The BaselineCalculator and ReportGenerator are created here and passed to no other
        // object.
        AnomalyEngine = new AnomalyDetectionEngine(EventStreamReader, new BaselineCalculator(), Baselines, BaselineWriter,
            Anomalies, AnomalyWriter, DetectorOrchestrator, new ReportGenerator(), logger, InventoryItemTypes, EventStoreFactory);
    }

    /// <summary>
    /// Each call makes a new cache object, so callers never share a repository instance, only the
    /// catalog and logger behind it.
    /// </summary>
    public EntityRepositoryCache<TEntity, Guid> Repositories<TEntity>() where TEntity : PersistableEntity =>
        new(Catalog, Logger);
}

/// <summary>
/// Each tenant's data is the database "inventory_{tenant}" on the server that the setting
/// INVENTORY_DB_CONNECTION names (by default MariaDB on localhost).
/// </summary>
public class TenantCatalog(string serverConnectionString) : ITenantCatalog
{
    /// <summary>
    /// This is read again on every access; the environment variable wins whenever it is set.
    /// </summary>
    public static string ServerConnectionStringSetting =>
        Environment.GetEnvironmentVariable("INVENTORY_DB_CONNECTION") ?? "Server=localhost;Port=3306;User ID=inventory;Password=inventory";

    /// <summary>
    /// Does no I/O and ignores the tag, so every tag of a tenant names the same database; the
    /// builder replaces any database already named in the server string, so "Example-1" gets
    /// "inventory_example1".
    /// </summary>
    public Task<DataStoreConfiguration> GetDataStoreConfiguration(string tenantCode, string tag) =>
        Task.FromResult(new DataStoreConfiguration
        {
            ConnectionString = new MySqlConnectionStringBuilder(serverConnectionString) { Database = DatabaseName(tenantCode) }.ConnectionString
        });

    /// <summary>Makes the tenant's database where it is missing, as provisioning a tenant does.</summary>
    public Task CreateTenantDatabase(string tenantCode) => Run($"CREATE DATABASE IF NOT EXISTS `{DatabaseName(tenantCode)}`");

    /// <summary>
    /// IF EXISTS makes dropping a database that is missing a no-op rather than an error.
    /// </summary>
    public Task DropTenantDatabase(string tenantCode) => Run($"DROP DATABASE IF EXISTS `{DatabaseName(tenantCode)}`");

    /// <summary>
    /// Lowercases the code, then keeps only ASCII letters and digits, so "Acme Bar#2" gives
    /// "inventory_acmebar2", and the name needs no escaping inside the backquotes of the CREATE and
    /// DROP statements; a null code throws at ToLowerInvariant.
    /// </summary>
    private static string DatabaseName(string tenantCode) =>
        "inventory_" + new string(tenantCode.ToLowerInvariant().Where(char.IsAsciiLetterOrDigit).ToArray());

    /// <summary>
    /// Connects with the server string as given, with no tenant database selected, and runs one
    /// statement; the connection is disposed when the method ends.
    /// </summary>
    private async Task Run(string sql)
    {
        await using var connection = new MySqlConnection(serverConnectionString);
        await connection.OpenAsync();
        await new MySqlCommand(sql, connection).ExecuteNonQueryAsync();
    }
}

/// <summary>Writes the library's log lines to the console.</summary>
public class ConsoleErrorLogger : IErrorLogger
{
    /// <summary>
    /// Only the exception's Message is written, not its type or stack trace; metaData appears
    /// through its ToString.
    /// </summary>
    public void AddToErrorLog(Exception ex, string message, LogMetaData metaData) => Console.Error.WriteLine($"ERROR {metaData} {message}: {ex.Message}");
    public void AddToErrorLog(Exception ex, LogMetaData metaData) => Console.Error.WriteLine($"ERROR {metaData} {ex.Message}");
    /// <summary>
    /// System-log messages are dropped.
    /// </summary>
    public void AddToSystemLog(string message, LogMetaData metaData) { }
    public void AddWarningToErrorLog(string message, LogMetaData metaData) => Console.Error.WriteLine($"WARNING {metaData} {message}");
}
