/*
 * Keeps one CurrentStock read-model row per inventory item and tenant in step with that item's
 * event stream. Most events go through Rebuild, which replays the item from the tenant's event
 * store and copies its name, location, vendor, unit, sort order and quantities onto the row,
 * either creating or updating it. Each event chooses whether a missing row may be created: final
 * counts, added quantities and RebuildRecords may create one, while removals and
 * below-reorder-point events only refresh an existing row. Item deletion skips the replay and
 * deletes rows by aggregate ID.
 */
using B3.CQRS.Core.ReadModel;
using B3.Data.Core.Repositories;
using B3.Common.Logging;
using B3.CQRS.Core.Base;
using B3.CQRS.Core.EventStore;
using Inventory.Core.Domain.InventoryItem.Events;
using Inventory.Core.Domain.InventoryItem.Model;
using Inventory.Core.Domain.InventoryItem.ReadModel;

namespace Inventory.Core.Domain.InventoryItem.ReadModel.WriteHandlers
{
    public class CurrentStockWriteHandler :
        ISubscribeToAsync<ItemCounted>,
        ISubscribeToAsync<ItemCountWasBelowReorderPoint>,
        ISubscribeToAsync<ItemDeleted>,
        ISubscribeToAsync<ItemQuantityRemoved>,
        ISubscribeToAsync<ItemQuantityAdded>
    {
        /// <summary>
        /// Gives each tenant its own repository, so every handler fetches it per call by tenant
        /// code.
        /// </summary>
        private readonly IEntityRepositoryCache<CurrentStock, Guid> _repositoryCacheCurrentStock;
        /// <summary>
        /// Each rebuild builds a fresh tenant event store from this factory to hydrate the item.
        /// </summary>
        private readonly IEventStoreFactory _eventStoreFactory;
        private readonly IErrorLogger _errorLogger;

        public CurrentStockWriteHandler(
            IEntityRepositoryCache<CurrentStock, Guid> repositoryCacheCurrentStock,
            IEventStoreFactory eventStoreFactory,
            IErrorLogger errorLogger)
        {
            _repositoryCacheCurrentStock = repositoryCacheCurrentStock;
            _eventStoreFactory = eventStoreFactory;
            _errorLogger = errorLogger;
        }

        /// <summary>
        /// Copies the item's full replayed state rather than applying the event's delta, so
        /// handling the same event twice writes the same quantities. When isItemRequiredToExist is
        /// true and no row is found, nothing is written.
        /// </summary>
        private async Task Rebuild(Guid aggregateID, string tenantCode, string updatedBy, bool isItemRequiredToExist, CancellationToken cancellationToken)
        {
            var repositoryCurrentStock = await _repositoryCacheCurrentStock.GetRepositoryForTenant(tenantCode);
            var eventStore = await _eventStoreFactory.Create(tenantCode, "", _errorLogger);
            // Hydration is passed CancellationToken.None, so only the later check can react to the
            // caller's token.
            var inventoryItem = await AggregateFactory.GetHydratedAggregate<Model.InventoryItem>(aggregateID, tenantCode, eventStore, CancellationToken.None);

            // An aggregate with an empty ID is treated the same as null. Either way the handler
            // throws, so no row is written from a blank item.
            if (inventoryItem == null || inventoryItem.AggregateID == Guid.Empty)
            {
                throw new Exception($"Inventory Item not found in Event Store for ID '{aggregateID}', Tenant: {tenantCode}");
            }

            // Runs before the row is read or written, so the row stays as it was if validation
            // throws.
            inventoryItem.Validate(tenantCode);

            // fill records
            CurrentStock? currentStock = await repositoryCurrentStock.GetByFriendlyID(inventoryItem.FriendlyID, true);

            // This is the only cancellation check, placed after the lookup and before any write.
            // The Apply methods pass CancellationToken.None, so only RebuildRecords can stop here.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            if (currentStock == null)
            {
                // Callers that may only refresh an existing row return here without creating
                // anything.
                if (isItemRequiredToExist)
                {
                    return;
                }
                // The row gets its own new _id. The aggregate ID is stored in
                // InventoryItemAggregateID, which is the key the ItemDeleted handler deletes by.
                currentStock = new CurrentStock()
                {
                    _id = Guid.NewGuid(),
                    InventoryItemAggregateID = aggregateID,
                    LocationFriendlyID = inventoryItem.LocationFriendlyID,
                    LastCountingSessionID = inventoryItem.LastCountingSessionID,
                    InventoryItemName = inventoryItem.Name,
                    PreferredVendor = inventoryItem.DefaultVendorCode,
                    Unit = inventoryItem.Unit,
                    SortNumber = inventoryItem.SortNumber,
                    QuantityLastCounted = inventoryItem.LastCountedQuantity,
                    QuantityOnHand = inventoryItem.QuantityOnHand,
                    QuantityOnOrder = inventoryItem.QuantityOnOrder,
                    DateUpdated = DateTime.UtcNow,
                    CreatedBy = updatedBy
                };
                await repositoryCurrentStock.Create(currentStock);
            }
            else
            {
                // Refreshes the copied fields on the existing row and stamps UpdatedBy. CreatedBy
                // and _id keep their original values.
                currentStock.LocationFriendlyID = inventoryItem.LocationFriendlyID;
                currentStock.InventoryItemName = inventoryItem.Name;
                currentStock.PreferredVendor = inventoryItem.DefaultVendorCode;
                currentStock.Unit = inventoryItem.Unit;
                currentStock.SortNumber = inventoryItem.SortNumber;
                // use LastCountedQuantity instead of Qty -- items might be resent or re-saved.
                // if someone just updates the name, it would set the _countOfQuantityRemoved to 0 like a count.
                // It's not technically wrong, but this handles it better.
                currentStock.QuantityLastCounted = inventoryItem.LastCountedQuantity;
                currentStock.QuantityOnHand = inventoryItem.QuantityOnHand;
                currentStock.QuantityOnOrder = inventoryItem.QuantityOnOrder;
                currentStock.DateUpdated = DateTime.UtcNow;
                currentStock.UpdatedBy = updatedBy;
                await repositoryCurrentStock.Update(currentStock);
            }
        }

        /// <summary>
        /// A null event throws. A non-final count writes nothing, and a final count may create the
        /// row.
        /// </summary>
        public async Task Apply(ItemCounted e, string tenantCode)
        {
            // We only update the CurrentStock on the FINAL count
            if (e == null)
            {
                throw new Exception($"ERROR: {nameof(ItemCounted)} event was null in event handler for {nameof(CurrentStockWriteHandler)}. Tenant: {tenantCode}");
            }

            if (e.IsFinalSubmitCount)
            {
               await Rebuild(e.AggregateID, tenantCode, e.CreatedBy, false, CancellationToken.None);
            }
        }

        public async Task Apply(ItemCountWasBelowReorderPoint e, string tenantCode)
        {
            await Task.Delay(400); // ensure other events have processed
            // Passes true, so this event only refreshes a row that already exists.
            await Rebuild(e.AggregateID, tenantCode, e.CreatedBy, true, CancellationToken.None);
        }

        /// <summary>
        /// Deletes the item's rows, found by InventoryItemAggregateID, with no rebuild, so the item
        /// need not still hydrate from the event store.
        /// </summary>
        public async Task Apply(ItemDeleted e, string tenantCode)
        {
            var repositoryCurrentStock = await _repositoryCacheCurrentStock.GetRepositoryForTenant(tenantCode);

            // A missing repository is logged as a warning and the method returns without throwing,
            // so the event does not fail.
            if (repositoryCurrentStock != null)
            {
                await repositoryCurrentStock.DeleteBy(nameof(CurrentStock.InventoryItemAggregateID), e.AggregateID);
            }
            else
            {
                _errorLogger.AddWarningToErrorLog(
                        $"Could not find repository '{nameof(_repositoryCacheCurrentStock)}' for tenant '{tenantCode}'",
                        LogMetaData.Create(tenantCode: tenantCode));
            }
        }

        public async Task Apply(ItemQuantityRemoved e, string tenantCode)
        {
            // Passes true, so a removal never creates a row for an item that has none.
            await Rebuild(e.AggregateID, tenantCode, e.CreatedBy, true, CancellationToken.None);
        }

        public async Task Apply(ItemQuantityAdded e, string tenantCode)
        {
            // Passes false, so adding quantity may create the item's first row.
            await Rebuild(e.AggregateID, tenantCode, e.CreatedBy, false, CancellationToken.None);
        }

        /// <summary>
        /// Public entry for a manual rebuild and the only path that forwards a real cancellation
        /// token. It may create the row.
        /// </summary>
        public async Task RebuildRecords(Guid aggregateID, string tenantCode, string updatedBy, CancellationToken ct = default)
        {
            await Rebuild(aggregateID, tenantCode, updatedBy, false, ct);
        }
    }
}
