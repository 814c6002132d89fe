/*
 * Builds an AnomalyContext for one detected anomaly by loading it and then adding its baseline,
 * item type details, recent counts, same-group peer stock changes, nearby vendor orders and who
 * counted the item, taken from the event stream. AssembleContext runs these steps one after
 * another. Each private helper catches every exception and returns null or an empty list, so a
 * failing source leaves only its part blank. The anomaly and baseline queries are not wrapped, so
 * their exceptions reach the caller. The item type lookup gates later steps: peers need its group
 * name, counter context needs its aggregate ID, and its cost prices the impact estimate.
 */
using Inventory.Core.AnomalyDetection.Interfaces;
using Inventory.Core.AnomalyDetection.Model;
using Inventory.Core.AnomalyDetection.ReadModel.QueryHandlers;
using Inventory.Core.Domain.InventoryItem.ReadModel.QueryHandlers;
using Inventory.Core.Domain.Location.ReadModel;
using Inventory.Core.Domain.VendorOrder.ReadModel.QueryHandlers;
using Inventory.Core.Intelligence.Interfaces;
using Inventory.Core.Intelligence.Model;
using B3.Common.Logging;

namespace Inventory.Core.Intelligence.Implementation;

public class AnomalyContextAssembler : IAnomalyContextAssembler
{
    private readonly IDetectedAnomalyQueryHandler _anomalyQuery;
    private readonly IAnomalyDetectionBaselineQueryHandler _baselineQuery;
    private readonly IInventoryItemCountHistoryQueryHandler _countHistoryQuery;
    private readonly IInventoryItemTypeQueryHandler _itemTypeQuery;
    private readonly ICurrentStockQueryHandler _currentStockQuery;
    private readonly IVendorOrderRecordQueryHandler _vendorOrderQuery;
    private readonly IEventStreamReader _eventStreamReader;
    private readonly IErrorLogger _errorLogger;

    public AnomalyContextAssembler(
        IDetectedAnomalyQueryHandler anomalyQuery,
        IAnomalyDetectionBaselineQueryHandler baselineQuery,
        IInventoryItemCountHistoryQueryHandler countHistoryQuery,
        IInventoryItemTypeQueryHandler itemTypeQuery,
        ICurrentStockQueryHandler currentStockQuery,
        IVendorOrderRecordQueryHandler vendorOrderQuery,
        IEventStreamReader eventStreamReader,
        IErrorLogger errorLogger)
    {
        _anomalyQuery = anomalyQuery;
        _baselineQuery = baselineQuery;
        _countHistoryQuery = countHistoryQuery;
        _itemTypeQuery = itemTypeQuery;
        _currentStockQuery = currentStockQuery;
        _vendorOrderQuery = vendorOrderQuery;
        _eventStreamReader = eventStreamReader;
        _errorLogger = errorLogger;
    }

    /// <summary>
    /// Returns null only when the anomaly itself is not found; every other missing source still
    /// yields a context with that part left empty or unset.
    /// </summary>
    public async Task<AnomalyContext?> AssembleContext(string tenantCode, Guid anomalyID, CancellationToken cancellationToken = default)
    {
        var anomaly = await _anomalyQuery.GetByID(tenantCode, anomalyID, cancellationToken);
        if (anomaly == null)
            return null;

        // ItemName starts as the friendly ID so there is always something to display, and it is
        // replaced by the item type's name when that lookup succeeds.
        var context = new AnomalyContext
        {
            Anomaly = anomaly,
            ItemName = anomaly.InventoryItemFriendlyID // fallback to friendly ID for display
        };

        // Get baseline if exists
        context.Baseline = await _baselineQuery.GetBaseline(tenantCode, anomaly.LocationFriendlyID, anomaly.InventoryItemFriendlyID, cancellationToken);

        // Get item type details for numeric values
        var itemType = await GetItemType(tenantCode, anomaly.InventoryItemFriendlyID);
        // When the item type is missing or its lookup failed, unit, cost, par and reorder point
        // are left as AnomalyContext sets them, and the peer and counter steps below are skipped.
        if (itemType != null)
        {
            context.ItemName = itemType.Name;
            context.Unit = itemType.Unit;
            context.UnitCost = itemType.Cost;
            context.CurrentParQuantity = itemType.ParQuantity;
            context.CurrentReorderPoint = itemType.ReorderPointQuantity;
        }

        // Get recent count history
        context.RecentCounts = await GetRecentCounts(tenantCode, anomaly.LocationFriendlyID, anomaly.InventoryItemFriendlyID);

        // Get peer items in the same group with their current stock
        if (itemType != null && !string.IsNullOrEmpty(itemType.GroupName))
        {
            context.PeerItemMovements = await GetPeerItemMovements(
                tenantCode, anomaly.LocationFriendlyID, itemType.GroupName,
                anomaly.InventoryItemFriendlyID, anomaly.OccurredAt);
        }

        // Get vendor order correlations
        context.VendorOrderCorrelations = await GetVendorOrderCorrelations(tenantCode, anomaly.OccurredAt);

        // Get counter context from event stream
        if (itemType != null)
        {
            context.CounterContext = await GetCounterContext(tenantCode, itemType.InventoryItemAggregateID, cancellationToken);
        }

        // Estimate financial impact from quantity delta
        if (context.RecentCounts.Count >= 2)
        {
            // GetRecentCounts sorts newest first, so index 0 is the latest count and index 1 the
            // one before it. With a prior count of 12, a latest count of 7 and a unit cost of
            // 3.50, the impact is |12 - 7| * 3.50 = 17.50. The sign is dropped, so a rise and a
            // fall of the same size give the same figure.
            var prior = context.RecentCounts.ElementAtOrDefault(1);
            var latest = context.RecentCounts.FirstOrDefault();
            if (prior != null && latest != null)
            {
                var quantityDelta = prior.Quantity - latest.Quantity;
                context.EstimatedFinancialImpact = Math.Abs(quantityDelta) * context.UnitCost;
            }
        }

        return context;
    }

    /// <summary>
    /// Any exception, like an item that is not found, becomes null. Note that the query takes the
    /// friendly ID before the tenant code.
    /// </summary>
    private async Task<Domain.InventoryItem.ReadModel.InventoryItemType?> GetItemType(string tenantCode, string inventoryItemFriendlyID)
    {
        try
        {
            return await _itemTypeQuery.GetByFriendlyID(inventoryItemFriendlyID, tenantCode);
        }
        catch
        {
            return null;
        }
    }

    private async Task<List<CountRecord>> GetRecentCounts(string tenantCode, string locationFriendlyID, string inventoryItemFriendlyID)
    {
        try
        {
            // Only LocationName is set, and it holds the location's friendly ID.
            var location = new LocationRecord { LocationName = locationFriendlyID };
            var history = await _countHistoryQuery.GetByLocation(location, tenantCode);

            // Filter to this specific inventory item by name (derived from friendly ID)
            var itemName = inventoryItemFriendlyID;
            // An ID such as "a:b:Flour,lb" reduces to "Flour": the text after the last ':' and
            // before its first ','. An ID with no ':' is compared whole, commas included.
            if (inventoryItemFriendlyID.Contains(':'))
            {
                // Take the part after the last ':' up to the first ','
                itemName = inventoryItemFriendlyID.Split(':').Last().Split(',').First();
            }

            // Keeps at most the 20 newest counts for the item, newest first. AssembleContext
            // relies on this order when it estimates the financial impact.
            return history
                .Where(c => c.InventoryItemName == itemName)
                .OrderByDescending(c => c.DateCounted)
                .Take(20)
                .Select(c => new CountRecord
                {
                    Quantity = c.Qty,
                    Unit = c.Unit,
                    DateCounted = c.DateCounted,
                    CountedBy = null // InventoryItemCountHistory doesn't carry user ID
                })
                .ToList();
        }
        catch
        {
            // An empty list means fewer than two counts, so the financial impact estimate is
            // skipped.
            return new List<CountRecord>();
        }
    }

    private async Task<List<PeerItemMovement>> GetPeerItemMovements(
        string tenantCode, string locationFriendlyID, string groupName,
        string excludeItemFriendlyID, DateTime aroundDate)
    {
        try
        {
            // Get all item types in the group at this location
            var groupItems = await _itemTypeQuery.GetByGroupName(groupName, tenantCode);

            var location = new LocationRecord { LocationName = locationFriendlyID };
            // ToDictionary throws if two stock rows share a FriendlyID. The catch below then turns
            // that into an empty peer list.
            var currentStocks = await _currentStockQuery.GetCurrentStockByLocation(location, tenantCode);
            // Stock rows are keyed by friendly ID (location, name and unit), so an item stocked in
            // several units keeps one row per unit.
            var stockLookup = currentStocks
                .ToDictionary(s => s.FriendlyID, s => s);

            var peers = new List<PeerItemMovement>();

            // Peers must sit at the anomaly's location and must not be the anomaly's own item.
            // Group items with no stock row at the location are skipped.
            foreach (var item in groupItems.Where(i =>
                i.FriendlyID != excludeItemFriendlyID &&
                i.LocationFriendlyID == locationFriendlyID))
            {
                if (stockLookup.TryGetValue(item.FriendlyID, out var stock))
                {
                    // PercentChange compares on-hand stock with the last counted quantity. With 15
                    // on hand and 20 last counted, it is (15 - 20) / 20 * 100 = -25. When the last
                    // count is zero or negative, it reports 0 instead of dividing.
                    peers.Add(new PeerItemMovement
                    {
                        ItemName = item.Name,
                        GroupName = groupName,
                        CurrentQuantity = stock.QuantityOnHand,
                        PreviousQuantity = stock.QuantityLastCounted,
                        PercentChange = stock.QuantityLastCounted > 0
                            ? ((stock.QuantityOnHand - stock.QuantityLastCounted) / stock.QuantityLastCounted) * 100
                            : 0
                    });
                }
            }

            return peers;
        }
        catch
        {
            return new List<PeerItemMovement>();
        }
    }

    /// <summary>
    /// Takes the tenant's orders created within two days either side of the anomaly, up to five in
    /// the order GetHistorical returns them. TotalDays is fractional, so an order 1.5 days away is
    /// included but is not flagged IsNearAnomalyDate, which needs one day or less.
    /// </summary>
    private async Task<List<VendorOrderCorrelation>> GetVendorOrderCorrelations(string tenantCode, DateTime anomalyDate)
    {
        try
        {
            var orders = await _vendorOrderQuery.GetHistorical(tenantCode);

            return orders
                .Where(o => Math.Abs((o.DateCreated - anomalyDate).TotalDays) <= 2) // +/- 2 days
                .Take(5)
                .Select(o => new VendorOrderCorrelation
                {
                    VendorName = o.Vendor,
                    OrderDate = o.DateCreated,
                    IsNearAnomalyDate = Math.Abs((o.DateCreated - anomalyDate).TotalDays) <= 1
                })
                .ToList();
        }
        catch
        {
            return new List<VendorOrderCorrelation>();
        }
    }

    private async Task<UserContext?> GetCounterContext(string tenantCode, Guid inventoryItemAggregateID, CancellationToken cancellationToken)
    {
        try
        {
            // Only events whose type ends in "ItemCounted" and that carry a UserID are counted
            // below.
            var events = await _eventStreamReader.ReadInventoryItemEvents(tenantCode, inventoryItemAggregateID, cancellationToken);

            // Find ItemCounted events with user attribution
            var countedEvents = events
                .Where(e => e.EventType.EndsWith("ItemCounted") && !string.IsNullOrEmpty(e.UserID))
                .ToList();

            // Returning null here means no count in the stream can be tied to a user. The caller
            // cannot tell this apart from a read failure.
            if (countedEvents.Count == 0)
                return null;

            // Find the most recent counter
            var mostRecentCounter = countedEvents.OrderByDescending(e => e.Created).First().UserID;

            // Find who counted most frequently
            var counterGroups = countedEvents.GroupBy(e => e.UserID).OrderByDescending(g => g.Count());
            // For counts by users A, B, A, C with B's the latest, the most recent counter is B and
            // the most frequent is A, so IsUsualCounter is false and TotalCountsForThisItem is 1.
            // OrderByDescending is stable, so among users tied for the most counts, the one
            // grouped first wins.
            var mostFrequentCounter = counterGroups.First().Key;

            var mostRecentUserEvents = countedEvents.Where(e => e.UserID == mostRecentCounter).ToList();

            // The average uses only the recent counter's events that carry a quantity.
            // DefaultIfEmpty(0) makes it 0 when there are none, because Average would throw on an
            // empty sequence.
            return new UserContext
            {
                UserID = mostRecentCounter,
                TotalCountsForThisItem = mostRecentUserEvents.Count,
                IsUsualCounter = mostRecentCounter == mostFrequentCounter,
                AverageQuantityCounted = mostRecentUserEvents
                    .Where(e => e.Quantity.HasValue)
                    .Select(e => e.Quantity!.Value)
                    .DefaultIfEmpty(0)
                    .Average()
            };
        }
        catch
        {
            return null;
        }
    }
}
