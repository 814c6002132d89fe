/*
 * Shared setup for the tests. A logger records errors and warnings, and a class fixture creates a
 * tenant database before a test class runs and drops it afterwards. The fixture's helpers send
 * commands for that tenant and open its event store and repositories.
 */
using B3.Common.Logging;
using B3.CQRS.Core.Base;
using B3.CQRS.Core.EventStore;
using B3.Data.Core.Repositories;
using CountingExample;
using Inventory.Core.Domain;
using Inventory.Core.Domain.InventoryItem.Commands;
using Inventory.Core.Domain.Location.Commands;

namespace Inventory.Core.Tests;

/// <summary>Keeps what the library logs, so that a test can look for it.</summary>
public class RecordingLogger : IErrorLogger
{
    /// <summary>
    /// Collected messages. Every write locks the list, since logging may come from several threads
    /// at once.
    /// </summary>
    public List<string> Errors { get; } = new();

    public void AddToErrorLog(Exception ex, string message, LogMetaData metaData) { lock (Errors) Errors.Add($"{message}: {ex.Message}"); }
    public void AddToErrorLog(Exception ex, LogMetaData metaData) { lock (Errors) Errors.Add(ex.Message); }
    /// <summary>
    /// System log messages are dropped; only errors and warnings are kept.
    /// </summary>
    public void AddToSystemLog(string message, LogMetaData metaData) { }
    public void AddWarningToErrorLog(string message, LogMetaData metaData) { lock (Errors) Errors.Add(message); }
}

/// <summary>
/// A fresh tenant database for one test class, with the library joined as the example joins it.
/// </summary>
public class TenantFixture : IAsyncLifetime
{
    /// <summary>
    /// "test" plus twelve hex digits of a new GUID, so each test class gets a database of its own.
    /// </summary>
    public string Tenant { get; } = "test" + Guid.NewGuid().ToString("N")[..12];
    public RecordingLogger Logger { get; } = new();
    public InventoryWiring Wiring { get; }

    public TenantFixture()
    {
        Wiring = new InventoryWiring(Logger);
    }

    /// <summary>
    /// xUnit calls this before the first test of the class, so the database exists by the time the
    /// tests run.
    /// </summary>
    public Task InitializeAsync() => Wiring.Catalog.CreateTenantDatabase(Tenant);

    public Task DisposeAsync() => Wiring.Catalog.DropTenantDatabase(Tenant);

    /// <summary>
    /// Appends six hex digits of a new GUID, keeping names apart between tests that share one
    /// tenant.
    /// </summary>
    public static string Unique(string name) => $"{name}{Guid.NewGuid().ToString("N")[..6]}";

    /// <summary>
    /// Sends commands to this fixture's tenant, with no cancellation.
    /// </summary>
    public Task Send(DomainCommand command) => Wiring.CommandSender.SendCommand(command, Tenant, default);

    public Task<IEventStore> EventStore() => Wiring.EventStoreFactory.Create(Tenant, "", Logger);

    public Task<IEntityRepository<T, Guid>> Repository<T>() where T : B3.Data.Core.PersistableEntity =>
        Wiring.Repositories<T>().GetRepositoryForTenant(Tenant);

    /// <summary>
    /// Sends an establish command and then a configure command, so the location also has a
    /// notification mode, Off unless one is given.
    /// </summary>
    public async Task<Guid> EstablishLocation(string name, VendorOrderNotificationModes mode = VendorOrderNotificationModes.Off)
    {
        var id = Guid.NewGuid();
        await Send(new EstablishLocation { AggregateID = id, CreatedBy = "tester", LocationName = name, TimeZone = "UTC" });
        await Send(new ConfigureLocation { AggregateID = id, CreatedBy = "tester", TimeZone = "UTC", VendorOrderNotificationMode = mode });
        return id;
    }

    public async Task<Guid> AddItem(string location, string name, string unit = "case", decimal par = 10, decimal reorderPoint = 4,
        string vendor = "Vendor", string group = null, decimal cost = 1, string createdBy = "tester")
    {
        var id = Guid.NewGuid();
        await Send(new AddItem
        {
            AggregateID = id, CreatedBy = createdBy, Name = name, Unit = unit, LocationFriendlyID = location, ParQuantity = par,
            ReorderPointQuantity = reorderPoint, PreferredVendor = vendor, GroupName = group, Cost = cost
        });
        return id;
    }

    /// <summary>
    /// Every call uses a new counting session ID, so each count is its own session. Passing isFinal
    /// false sends a count that is not the final submit.
    /// </summary>
    public Task Count(Guid itemID, string location, decimal quantity, bool isFinal = true, string unit = "case", string by = "tester") =>
        Send(new CountItem
        {
            AggregateID = itemID, CreatedBy = by, Qty = quantity, Unit = unit, LocationFriendlyID = location,
            CountingSessionID = Guid.NewGuid(), IsFinalSubmitCount = isFinal
        });
}
