/*
 * Runs one counting day from start to finish for a newly created tenant database. It establishes
 * and configures a location, adds four items with par and reorder quantities, then starts a
 * counting session and submits final counts through the counting service. Afterwards it prints
 * current stock, the vendor orders placed and a Markdown anomaly report. Commands go through the
 * wiring's CommandSender with the tenant code and a default cancellation token, and the tenant
 * database is never dropped, so every run leaves one behind.
 */
using CountingExample;
using Inventory.Core.AnomalyDetection.Model.Enums;
using Inventory.Core.Contracts;
using Inventory.Core.Domain;
using Inventory.Core.Domain.CountingSession.Commands;
using Inventory.Core.Domain.InventoryItem.Commands;
using Inventory.Core.Domain.InventoryItem.Model;
using Inventory.Core.Domain.Location.Commands;
using Inventory.Core.Domain.Location.ReadModel;
using Inventory.Core.Model;

// One counting day for a fresh tenant, done as Inventory.Core's callers do it.
var tenant = $"example{DateTime.UtcNow:yyyyMMddHHmmss}";
// No connection string is given, so the INVENTORY_DB_CONNECTION setting or its default is used.
var wiring = new InventoryWiring(new ConsoleErrorLogger());
// The database must exist before the first command, since the catalog only names it and never
// creates it on use.
await wiring.Catalog.CreateTenantDatabase(tenant);
const string location = "Main Bar";
const string user = "example";

var locationID = Guid.NewGuid();
// Items and the counting session refer to the location by its name, the same text passed as
// LocationFriendlyID, not by this ID.
await wiring.CommandSender.SendCommand(new EstablishLocation { AggregateID = locationID, CreatedBy = user, LocationName = location, TimeZone = "America/Chicago" }, tenant, default);
await wiring.CommandSender.SendCommand(new ConfigureLocation { AggregateID = locationID, CreatedBy = user, TimeZone = "America/Chicago", VendorOrderNotificationMode = VendorOrderNotificationModes.ByLocation }, tenant, default);

// Count is the quantity submitted: Limes (3 < 4) and Tonic Water (6 < 8) are counted below their
// reorder points, while Mint (9 ≥ 5) and Napkins (5 ≥ 2) are not.
var items = new (string Name, string Unit, string Vendor, decimal Par, decimal ReorderPoint, decimal Count)[]
{
    ("Limes", "case", "Fresh Farms", 10, 4, 3),
    ("Mint", "bunch", "Fresh Farms", 12, 5, 9),
    ("Tonic Water", "bottle", "Beverage Co", 24, 8, 6),
    ("Napkins", "pack", "Paper Supply", 6, 2, 5),
};
var itemIDs = new Dictionary<string, Guid>();
foreach (var item in items)
{
    // Maps each item name to its new ID, so the submission below can link a count to its item; a
    // repeated name would overwrite the earlier ID.
    itemIDs[item.Name] = Guid.NewGuid();
    await wiring.CommandSender.SendCommand(new AddItem
    {
        AggregateID = itemIDs[item.Name], CreatedBy = user, Name = item.Name, Unit = item.Unit, LocationFriendlyID = location,
        PreferredVendor = item.Vendor, ParQuantity = item.Par, ReorderPointQuantity = item.ReorderPoint, Cost = 2.5m
    }, tenant, default);
}

var sessionID = Guid.NewGuid();
await wiring.CountingService.StartCountingSession(tenant, new StartCountingSession { AggregateID = sessionID, CreatedBy = user, LocationFriendlyID = location, Platform = "web", Source = "example" }, null);
// Each count is keyed by the session ID and item ID, with its quantity as text from
// decimal.ToString under the current culture, so 3 becomes "3".
await wiring.CountingService.SubmitFinalCountsForLocation(tenant, new SubmitFinalCountsRequest
{
    LocationFriendlyID = location,
    CountingSessionID = sessionID,
    DateOfSubmission = DateTime.UtcNow,
    SubmittedBy = user,
    Platform = "web",
    Items = items.Select(i => new CountItemModel(sessionID, itemIDs[i.Name]) { ItemName = i.Name, Unit = i.Unit, ItemQuantityDisplayString = i.Count.ToString() }).ToArray()
}, null, new ConsoleProgress());

Console.WriteLine($"\nCurrent stock at {location} (tenant {tenant}):");
// The query is given a LocationRecord carrying only the name; rows are sorted by SortNumber, then
// by item name.
foreach (var stock in (await wiring.CurrentStocks.GetCurrentStockByLocation(new LocationRecord { LocationName = location }, tenant)).OrderBy(s => s.SortNumber).ThenBy(s => s.InventoryItemName))
{
    Console.WriteLine($"  {stock.InventoryItemName,-12} {stock.QuantityOnHand,6} {stock.Unit,-7} on order {stock.QuantityOnOrder,3}  vendor {stock.PreferredVendor}");
}

Console.WriteLine("\nPlaced vendor orders:");
foreach (var order in await wiring.VendorOrders.GetHistorical(tenant))
{
    Console.WriteLine($"  {order.Vendor} for {order.TiedToLocationFriendlyID} on {order.OrderDate:uuuu-MM-dd} ({order.Status}):");
    foreach (var line in order.Items)
    {
        // "0.##" prints at most two decimal places, so 7 prints as "7" and 7.5 as "7.5".
        Console.WriteLine($"    {line.ItemName,-12} {line.Quantity,4:0.##} {line.Unit}");
    }
}

// The report window opens one day back, which covers every event of this run.
var from = DateTime.UtcNow.AddDays(-1);
foreach (var item in items)
{
    // Each item's friendly ID is rebuilt from location, name and unit, and its analysis is awaited
    // before the next one, so every baseline and anomaly is saved before the report reads them.
    await wiring.AnomalyEngine.AnalyzeInventoryItem(tenant, InventoryItem.GetFriendlyID(location, item.Name, item.Unit), location, default);
}
Console.WriteLine();
Console.WriteLine(await wiring.AnomalyEngine.GenerateTenantReport(tenant, from, DateTime.UtcNow, ReportFormat.Markdown, default));

/// <summary>Prints the counting service's progress as it comes.</summary>
class ConsoleProgress : IProgress<(string message, int percent)>
{
    /// <summary>
    /// Writes at once on the caller's thread, with the percent right-aligned in three characters.
    /// </summary>
    public void Report((string message, int percent) value) => Console.WriteLine($"[{value.percent,3}%] {value.message}");
}
