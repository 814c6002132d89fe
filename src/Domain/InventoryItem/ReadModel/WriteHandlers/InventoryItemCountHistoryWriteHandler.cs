/*
 * Adds one history row for each final submitted count of an inventory item and removes all of an
 * item's rows when the item is deleted. For a final count it replays the item from the tenant's
 * event store only to check it and read its current name. Quantity, unit, location and count time
 * are taken from the event itself. The shown code only creates and deletes rows and never updates
 * them.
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
    public class InventoryItemCountHistoryWriteHandler :
        ISubscribeToAsync<ItemCounted>,
        ISubscribeToAsync<ItemDeleted>
    {
        private readonly IEntityRepositoryCache<InventoryItemCountHistory, Guid> _repositoryCacheInventoryItemCountHistory;
        private readonly IEventStoreFactory _eventStoreFactory;
        private readonly IErrorLogger _errorLogger;

        public InventoryItemCountHistoryWriteHandler(
            IEntityRepositoryCache<InventoryItemCountHistory, Guid> repositoryCacheInventoryItemCountHistory,
            IEventStoreFactory eventStoreFactory,
            IErrorLogger errorLogger)
        {
            _repositoryCacheInventoryItemCountHistory = repositoryCacheInventoryItemCountHistory;
            _eventStoreFactory = eventStoreFactory;
            _errorLogger = errorLogger;
        }

        public async Task Apply(ItemCounted e, string tenantCode)
        {
            // Non-final counts return without touching the store or the repository.
            if (e.IsFinalSubmitCount)
            {
                var repositoryInventoryItemCountHistory = await _repositoryCacheInventoryItemCountHistory.GetRepositoryForTenant(tenantCode);
                var eventStore = await _eventStoreFactory.Create(tenantCode, "", _errorLogger);
                // The replayed aggregate supplies only the name and the validation check.
                // Everything else recorded comes from the event.
                var inventoryItem = await AggregateFactory.GetHydratedAggregate<Model.InventoryItem>(e.AggregateID, tenantCode, eventStore, CancellationToken.None);

                // Throwing here, before Create, means no history row is written for an item that
                // cannot be replayed.
                if (inventoryItem == null || inventoryItem.AggregateID == Guid.Empty)
                {
                    throw new Exception($"Inventory Item not found in Event Store for ID '{e.AggregateID}', Tenant: {tenantCode}");
                }

                // The row is created only after this call returns. DateCounted comes from the
                // event's Created time and DateCreated from the write time, so the two differ by
                // however long handling took.
                inventoryItem.Validate(tenantCode);

                // fill records
                await repositoryInventoryItemCountHistory.Create(new InventoryItemCountHistory()
                {
                    _id = Guid.NewGuid(),
                    InventoryItemAggregateID = e.AggregateID,
                    InventoryItemName = inventoryItem.Name,
                    LocationFriendlyID = e.LocationFriendlyID,
                    DateCounted = e.Created,
                    DateCreated = DateTime.UtcNow,
                    Qty = e.Qty,
                    Unit = e.Unit
                });
            }
        }

        /// <summary>
        /// Deletes every history row of the item, found by InventoryItemAggregateID, since each row
        /// has its own _id.
        /// </summary>
        public async Task Apply(ItemDeleted e, string tenantCode)
        {
            var repositoryInventoryItemCountHistory = await _repositoryCacheInventoryItemCountHistory.GetRepositoryForTenant(tenantCode);

            // A missing repository is logged as a warning and the method returns normally instead
            // of failing the event.
            if (repositoryInventoryItemCountHistory != null)
            {
                await repositoryInventoryItemCountHistory.DeleteBy(nameof(InventoryItemCountHistory.InventoryItemAggregateID), e.AggregateID);
            }
            else
            {
                _errorLogger.AddWarningToErrorLog(
                        $"Could not find repository '{nameof(_repositoryCacheInventoryItemCountHistory)}' for tenant '{tenantCode}'",
                        LogMetaData.Create(tenantCode: tenantCode));
            }
        }
    }
}
