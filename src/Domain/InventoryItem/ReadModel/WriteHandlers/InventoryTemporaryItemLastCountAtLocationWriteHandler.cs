/*
 * Maintains one temporary last-count row per counted item. A non-final ItemCounted creates or
 * updates that row from the event plus the replayed aggregate, and a final submit count removes
 * the item's rows. ItemDeleted also removes the row, matched by the aggregate's friendly ID, and
 * logs any failure instead of throwing it.
 */
using B3.Common.Logging;
using B3.CQRS.Core.Base;
using B3.CQRS.Core.EventStore;
using B3.CQRS.Core.ReadModel;
using B3.Data.Core.Repositories;
using Inventory.Core.Domain.InventoryItem.Events;
using Inventory.Core.Domain.InventoryItem.Model;

namespace Inventory.Core.Domain.InventoryItem.ReadModel.WriteHandlers
{
	public class InventoryTemporaryItemLastCountAtLocationWriteHandler
		: ISubscribeToAsync<ItemCounted>,
			ISubscribeToAsync<ItemDeleted>
	{
		private readonly IEntityRepositoryCache<InventoryTemporaryItemLastCountAtLocation, Guid> _tempRepositoryCache;
		private readonly IEventStoreFactory _eventStoreFactory;
		private readonly IErrorLogger _errorLogger;

		public InventoryTemporaryItemLastCountAtLocationWriteHandler(IEntityRepositoryCache<InventoryTemporaryItemLastCountAtLocation, Guid> tempRepositoryCache, IEventStoreFactory eventStoreFactory, IErrorLogger errorLogger)
		{
			_tempRepositoryCache = tempRepositoryCache;
			_eventStoreFactory = eventStoreFactory;
			_errorLogger = errorLogger;
		}

		public async Task Apply(ItemCounted e, string tenantCode)
		{
			var tempRepository = await _tempRepositoryCache.GetRepositoryForTenant(tenantCode);
			var eventStore = await _eventStoreFactory.Create(tenantCode, "", _errorLogger);

			if (tempRepository is null)
			{
				throw new NullReferenceException(nameof(tempRepository));
			}
			if (eventStore is null)
			{
				throw new NullReferenceException(nameof(eventStore));
			}

			// A final count deletes the item's records, found by InventoryItemAggregateID, since
			// records created below get a fresh random _id.
			if (e.IsFinalSubmitCount)
			{
				await tempRepository.DeleteBy(nameof(InventoryTemporaryItemLastCountAtLocation.InventoryItemAggregateID), e.AggregateID);
			}
			else
			{
				// Name, location, unit and friendly ID are taken from the replayed aggregate
				// rather than from the event.
				var hydratedCountedItem = await AggregateFactory.GetHydratedAggregate<Model.InventoryItem>(e.AggregateID, tenantCode, eventStore);
				if (hydratedCountedItem is null || hydratedCountedItem.AggregateID == default)
				{
					throw new Exception($"Inventory Item not found in Event Store for ID '{e.AggregateID}', Tenant: {tenantCode}");
				}

				hydratedCountedItem.Validate(tenantCode);

				// The row is found by the aggregate's friendly ID, so later counts overwrite the
				// single row made by the first one.
				var lastCountRecord = await tempRepository.GetByFriendlyID(hydratedCountedItem.FriendlyID, true);
				if (lastCountRecord is null) //add
				{
					var temp = new InventoryTemporaryItemLastCountAtLocation
					{
						_id = Guid.NewGuid(),
						CountingSessionID = e.CountingSessionID,
						InventoryItemAggregateID = hydratedCountedItem.AggregateID,
						InventoryItemName = hydratedCountedItem.Name,
						LocationFriendlyID = hydratedCountedItem.LocationFriendlyID,
						Unit = hydratedCountedItem.Unit,
						Qty = e.Qty,
						IsPartialCount = e.IsPartialCount,
						DateUpdated = DateTime.UtcNow,
						CreatedBy = e.CreatedBy
					};
					await tempRepository.Create(temp);
				}
				else //or update
				{
					// An update keeps name, location, aggregate ID and CreatedBy from the first
					// count, and the event's CreatedBy goes to UpdatedBy. For example, counts of 5
					// then 3 leave Qty at 3.
					lastCountRecord.CountingSessionID = e.CountingSessionID;
					lastCountRecord.Unit = hydratedCountedItem.Unit;
					lastCountRecord.Qty = e.Qty;
					lastCountRecord.IsPartialCount = e.IsPartialCount;
					lastCountRecord.DateUpdated = DateTime.UtcNow;
					lastCountRecord.UpdatedBy = e.CreatedBy;
					await tempRepository.Update(lastCountRecord);
				}
			}
		}

		/// <summary>
		/// Failures, including a missing repository or event store, are logged here and not
		/// rethrown.
		/// </summary>
		public async Task Apply(ItemDeleted e, string tenantCode)
		{
			try
			{
				var tempRepository = await _tempRepositoryCache.GetRepositoryForTenant(tenantCode);
				var eventStore = await _eventStoreFactory.Create(tenantCode, "", _errorLogger);

				if (tempRepository is null)
				{
					throw new NullReferenceException(nameof(tempRepository));
				}
				if (eventStore is null)
				{
					throw new NullReferenceException(nameof(eventStore));
				}

				// No found check is made on the aggregate, so any failure reading FriendlyID lands
				// in the catch below and is logged.
				var hydratedCountedItem = await AggregateFactory.GetHydratedAggregate<Model.InventoryItem>(e.AggregateID, tenantCode, eventStore);
				var lastCountRecord = await tempRepository.GetByFriendlyID(hydratedCountedItem.FriendlyID, true);
				if (lastCountRecord is not null)
				{
					// Deletes only the single row matched by friendly ID, using that row's own
					// _id.
					await tempRepository.Delete(lastCountRecord._id);
				}
			}
			catch (Exception ex)
			{
				_errorLogger.AddToErrorLog(ex, LogMetaData.Create(tenantCode));
			}
		}
	}
}
