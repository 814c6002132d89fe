/*
 * Reads an inventory item's event stream from the event store and turns each raw event into an
 * InventoryEventWrapper, copying a few well-known fields out of the event's data dictionary.
 * ReadLocationEvents rebuilds the Location aggregate to get its name, asks the item read model
 * which items are there, and reads each item's stream through ReadInventoryItemEvents.
 * ReadEventsSince also reads through ReadInventoryItemEvents, so an inner failure is logged there
 * and again by the caller before it propagates.
 */
using B3.CQRS.Core.Base;
using B3.CQRS.Core.EventStore;
using B3.Common.Logging;
using Inventory.Core.AnomalyDetection.Interfaces;
using Inventory.Core.AnomalyDetection.Model;
using Inventory.Core.Domain.InventoryItem.ReadModel.QueryHandlers;
using Inventory.Core.Domain.Location.ReadModel;

namespace Inventory.Core.AnomalyDetection.Implementation;

public class EventStoreStreamReader : IEventStreamReader
{
    private readonly IEventStoreFactory _eventStoreFactory;
    private readonly IErrorLogger _errorLogger;
    private readonly IInventoryItemTypeQueryHandler _inventoryItemTypeQueryHandler;

    public EventStoreStreamReader(
        IEventStoreFactory eventStoreFactory,
        IErrorLogger errorLogger,
        IInventoryItemTypeQueryHandler inventoryItemTypeQueryHandler)
    {
        _eventStoreFactory = eventStoreFactory;
        _errorLogger = errorLogger;
        _inventoryItemTypeQueryHandler = inventoryItemTypeQueryHandler;
    }

    /// <summary>
    /// Read all events for an inventory item from the event store.
    /// </summary>
    public async Task<List<InventoryEventWrapper>> ReadInventoryItemEvents(
        string tenantCode,
        Guid inventoryItemID,
        CancellationToken cancellationToken)
    {
        try
        {
            var eventStore = await _eventStoreFactory.Create(
                tenantCode, "", _errorLogger, true);

            // The aggregate type parameter picks the item stream type, and inventoryItemID picks
            // the stream.
            var rawEvents = await eventStore.LoadRawEventsFor<Inventory.Core.Domain.InventoryItem.Model.InventoryItem>(
                inventoryItemID,
                tenantCode,
                cancellationToken);

            // Events keep the order the store returns them in. A bad value in the data dictionary
            // makes the mapping throw, and the catch below logs that too.
            return rawEvents.Select(MapRawEventToWrapper).ToList();
        }
        catch (Exception ex)
        {
            _errorLogger.AddToErrorLog(ex,
                message: $"Failed to read events for inventory item {inventoryItemID}",
                metaData: LogMetaData.Create(tenantCode, nameof(EventStoreStreamReader)));
            // A bare throw rethrows the exception with its original stack trace after logging.
            throw;
        }
    }

    /// <summary>
    /// Read all events for all items currently at a location.
    /// </summary>
    public async Task<Dictionary<Guid, List<InventoryEventWrapper>>> ReadLocationEvents(
        string tenantCode,
        Guid locationID,
        CancellationToken cancellationToken)
    {
        try
        {
            // The items at this location come from the item read model, which keys them by the
            // location's name; the name comes from the Location aggregate.
            var eventStore = await _eventStoreFactory.Create(tenantCode, "", _errorLogger, true);
            // The Location aggregate is rebuilt from its events only to read LocationName, which
            // GetByLocation needs in the LocationRecord.
            var location = await AggregateFactory.GetHydratedAggregate<Inventory.Core.Domain.Location.Model.Location>(
                locationID, tenantCode, eventStore, cancellationToken);
            var items = await _inventoryItemTypeQueryHandler.GetByLocation(new LocationRecord(locationID, location.LocationName), tenantCode);

            var eventsByItem = new Dictionary<Guid, List<InventoryEventWrapper>>();
            // Items are read one after another, each awaited before the next, and one failed item
            // fails the whole call with no partial result. With no items the result is an empty
            // dictionary.
            foreach (var item in items)
            {
                // The indexer overwrites, so a repeated aggregate ID keeps only the last read
                // instead of throwing as Add would.
                eventsByItem[item.InventoryItemAggregateID] = await ReadInventoryItemEvents(tenantCode, item.InventoryItemAggregateID, cancellationToken);
            }
            return eventsByItem;
        }
        catch (Exception ex)
        {
            _errorLogger.AddToErrorLog(ex,
                message: $"Failed to read location events for location {locationID}",
                metaData: LogMetaData.Create(tenantCode, nameof(EventStoreStreamReader)));
            throw;
        }
    }

    /// <summary>
    /// Read the latest events since a given event number.
    /// </summary>
    public async Task<List<InventoryEventWrapper>> ReadEventsSince(
        string tenantCode,
        Guid inventoryItemID,
        long lastEventNumber,
        CancellationToken cancellationToken)
    {
        try
        {
            // Load all events and filter
            var allEvents = await ReadInventoryItemEvents(tenantCode, inventoryItemID, cancellationToken);

            // The comparison is strict, so the given number itself is excluded. For example,
            // events 3, 4, 5 and 6 with lastEventNumber 4 return 5 and 6.
            return allEvents
                .Where(e => e.EventNumber > lastEventNumber)
                .ToList();
        }
        catch (Exception ex)
        {
            _errorLogger.AddToErrorLog(ex,
                message: $"Failed to read events since {lastEventNumber} for item {inventoryItemID}",
                metaData: LogMetaData.Create(tenantCode, nameof(EventStoreStreamReader)));
            throw;
        }
    }

    /// <summary>
    /// A key missing from Data leaves the matching wrapper property at its default. A key present
    /// with a null value gives 0 for decimals and false for booleans, because Convert maps null
    /// that way. A value Convert cannot parse throws.
    /// </summary>
    private InventoryEventWrapper MapRawEventToWrapper(RawEvent rawEvent)
    {
        var wrapper = new InventoryEventWrapper
        {
            EventID = rawEvent.ID,
            EventType = rawEvent.EventName,
            Created = rawEvent.Created,
            UserID = rawEvent.CreatedBy,
            EventNumber = rawEvent.EventNumber,
            RawEventData = rawEvent.Data
        };

        // Extract common fields from event data dictionary
        if (rawEvent.Data != null)
        {
            if (rawEvent.Data.ContainsKey("Qty"))
                wrapper.Quantity = Convert.ToDecimal(rawEvent.Data["Qty"]);

            if (rawEvent.Data.ContainsKey("Unit"))
                wrapper.Unit = rawEvent.Data["Unit"]?.ToString();

            if (rawEvent.Data.ContainsKey("IsFinalSubmitCount"))
                wrapper.IsFinalSubmitCount = Convert.ToBoolean(rawEvent.Data["IsFinalSubmitCount"]);

            if (rawEvent.Data.ContainsKey("IsPartialCount"))
                wrapper.IsPartialCount = Convert.ToBoolean(rawEvent.Data["IsPartialCount"]);

            if (rawEvent.Data.ContainsKey("RequiredQuantity"))
                wrapper.RequiredQuantity = Convert.ToDecimal(rawEvent.Data["RequiredQuantity"]);
        }

        return wrapper;
    }
}
