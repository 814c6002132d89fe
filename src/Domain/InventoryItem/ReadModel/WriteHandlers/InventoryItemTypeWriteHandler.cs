/*
 * Keeps the InventoryItemType read model in step with InventoryItem events for each tenant.
 * ItemAdded creates a row directly from the event, with the next sort number within its location
 * and group. ItemDeleted removes the row. Each other subscribed event rebuilds the row from the
 * aggregate replayed out of the event store. Creations and rebuilds not made by the data loader
 * are followed by an InventoryItemTypeChanged notification on the default PubSub hub, and
 * RebuildIfOlderThan lets callers refresh a stale row on demand.
 */
using B3.Common.Logging;
using B3.CQRS.Core.Base;
using B3.CQRS.Core.EventStore;
using B3.CQRS.Core.ReadModel;
using B3.Data.Core.Repositories;
using Humanizer;
using Inventory.Core.Configuration;
using Inventory.Core.Domain.InventoryItem.Events;
using Inventory.Core.Domain.InventoryItem.Model;
using Inventory.Core.Domain.InventoryItem.Notifications;
using PubSub;

namespace Inventory.Core.Domain.InventoryItem.ReadModel.WriteHandlers
{
	public class InventoryItemTypeWriteHandler
		: ISubscribeToAsync<ItemAdded>,
			ISubscribeToAsync<PreferredVendorChanged>,
			ISubscribeToAsync<ItemQuantityConfigurationChanged>,
			ISubscribeToAsync<ItemAssignedToGroup>,
			ISubscribeToAsync<ItemUnitChanged>,
			ISubscribeToAsync<ItemSorted>,
			ISubscribeToAsync<ItemCostChanged>,
			ISubscribeToAsync<ItemBasicInfoUpdated>,
			ISubscribeToAsync<ItemSKUChanged>,
			ISubscribeToAsync<ItemArchived>,
			ISubscribeToAsync<ItemDeleted>
	{
		/// <summary>
		/// Wraps the process-wide default hub, so every handler instance publishes to the same
		/// subscribers.
		/// </summary>
		private static Hub Hub => Hub.Default;

		private readonly IEntityRepositoryCache<InventoryItemType, Guid> _repositoryCacheInventoryItemType;
		private readonly IEventStoreFactory _eventStoreFactory;
		private readonly IErrorLogger _errorLogger;

		public InventoryItemTypeWriteHandler(IEntityRepositoryCache<InventoryItemType, Guid> repositoryCacheInventoryItemType, IEventStoreFactory eventStoreFactory, IErrorLogger errorLogger)
		{
			_repositoryCacheInventoryItemType = repositoryCacheInventoryItemType;
			_eventStoreFactory = eventStoreFactory;
			_errorLogger = errorLogger;
		}

		public async Task Apply(ItemAdded e, string tenantCode)
		{
			var repository = await _repositoryCacheInventoryItemType.GetRepositoryForTenant(tenantCode);
			var locationItems = await repository.GetBy("LocationFriendlyID", e.LocationFriendlyID);
			// GroupName is compared with string equality, so a null group matches only other null
			// groups.
			locationItems = locationItems.Where(x => x.GroupName == e.GroupName).ToList();

			// The sort number is one past the highest in the same location and group, or 0 for the
			// first item. For example, existing 0, 1 and 4 give 5.
			var sortNumber = 0;
			if (locationItems.Any())
			{
				sortNumber = locationItems.Max(x => x.SortNumber) + 1;
			}

			// _id and InventoryItemAggregateID both take the aggregate ID, which Rebuild and
			// Delete look rows up by. A null Unit is stored as an empty string.
			await repository.Create(new InventoryItemType
			{
				_id = e.AggregateID,
				InventoryItemAggregateID = e.AggregateID,
				Name = e.Name,
				Unit = e.Unit ?? "",
				SKU = e.SKU,
				ParQuantity = e.ParQuantity,
				ReorderPointQuantity = e.ReorderPointQuantity,
				LocationFriendlyID = e.LocationFriendlyID,
				PreferredVendor = e.PreferredVendor,
				GroupName = e.GroupName,
				SortNumber = sortNumber,
				Cost = e.Cost,
				IsArchived = false,
				DateUpdated = DateTime.UtcNow,
				CreatedBy = e.CreatedBy
			});

			// Items created by the data loader raise no notification. The published ID is the
			// event's ID, not the aggregate's.
			if (e.CreatedBy != Constants.DATALOADER_CREATEDBY_NAME)
			{
				await Hub.PublishAsync(new InventoryItemTypeChanged
				{
					ID = e.ID
				});
			}
		}

		/// <summary>
		/// Rebuilds only when the stored DateUpdated is at or before expirationDate. With
		/// shouldFailSilently true (the default), a missing row simply returns, and any other
		/// exception is logged and swallowed. With false, a missing row throws, and every exception
		/// is logged and then rethrown.
		/// </summary>
		public async Task RebuildIfOlderThan(Guid aggregateID, string tenantCode, DateTime expirationDate, CancellationToken cancellationToken, bool shouldFailSilently = true)
		{
			try
			{
				var repositoryInventoryItemType = await _repositoryCacheInventoryItemType.GetRepositoryForTenant(tenantCode);
				var queryResult = await repositoryInventoryItemType.GetByID(aggregateID);

				if (queryResult is null || queryResult._id == default)
				{
					if (shouldFailSilently)
					{
						return;
					}
					throw new Exception($"{nameof(InventoryItemType)} with ID '{aggregateID}' was not found in the read model class '{nameof(InventoryItemTypeWriteHandler)}'");
				}

				if (queryResult.DateUpdated <= expirationDate)
				{
					// The row's previous UpdatedBy is passed on, so an on-demand refresh keeps the
					// recorded updater unchanged.
					await Rebuild(aggregateID, tenantCode, queryResult.UpdatedBy, cancellationToken);
				}
			}
			catch (Exception ex)
			{
				_errorLogger.AddToErrorLog(ex, LogMetaData.Create(tenantCode));
				if (!shouldFailSilently)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Replays the aggregate from the tenant's event store and overwrites the read-model row
		/// with its state through Upsert. The row's fields therefore reflect the events, whatever
		/// the row held before. Only CreatedBy is carried over from the existing row (null if there
		/// was none), and DateUpdated is set to the current UTC time.
		/// </summary>
		public async Task Rebuild(Guid aggregateID, string tenantCode, string updatedBy, CancellationToken cancellationToken)
		{
			var es = await _eventStoreFactory.Create(tenantCode, "", _errorLogger);

			var item = await AggregateFactory.GetHydratedAggregate<Model.InventoryItem>(aggregateID, tenantCode, es, cancellationToken);
			// If the hydrated aggregate has no ID, nothing is written and the call throws, asking
			// for a create command first.
			if (item.AggregateID == default)
			{
				throw new Exception($"No {nameof(Model.InventoryItem).Humanize()} found for id '{aggregateID}'.  You must use a create command first.");
			}

			var repository = await _repositoryCacheInventoryItemType.GetRepositoryForTenant(tenantCode);
			// The existing row is read only to keep its CreatedBy across the upsert.
			var result = await repository.GetByID(aggregateID);
			// PreferredVendor is taken from the aggregate's DefaultVendorCode, and a null Unit
			// falls back to an empty string.
			var newInventoryItemType = new InventoryItemType
			{
				_id = aggregateID,
				InventoryItemAggregateID = item.AggregateID,
				Name = item.Name,
				Unit = item.Unit ?? string.Empty,
				SKU = item.SKU,
				ParQuantity = item.ParQuantity,
				ReorderPointQuantity = item.ReorderPointQuantity,
				LocationFriendlyID = item.LocationFriendlyID,
				PreferredVendor = item.DefaultVendorCode,
				GroupName = item.GroupName,
				SortNumber = item.SortNumber,
				Cost = item.Cost,
				IsArchived = item.IsArchived,
				DateUpdated = DateTime.UtcNow,
				CreatedBy = result?.CreatedBy,
				UpdatedBy = updatedBy
			};

			// Upsert creates the row if absent, so Rebuild can also restore a row that was deleted
			// or never written.
			await repository.Upsert(newInventoryItemType);
		}

		/// <summary>
		/// Like the handlers below, this ignores the event's own fields and rebuilds from the full
		/// event stream. It passes the event's CreatedBy as the row's UpdatedBy and uses
		/// CancellationToken.None.
		/// </summary>
		public async Task Apply(ItemBasicInfoUpdated e, string tenantCode)
		{
			await Rebuild(e.AggregateID, tenantCode, e.CreatedBy, CancellationToken.None);

			if (e.CreatedBy != Constants.DATALOADER_CREATEDBY_NAME)
			{
				await Hub.PublishAsync(new InventoryItemTypeChanged
				{
					ID = e.ID
				});
			}
		}

		public async Task Apply(PreferredVendorChanged e, string tenantCode)
		{
			await Rebuild(e.AggregateID, tenantCode, e.CreatedBy, CancellationToken.None);

			if (e.CreatedBy != Constants.DATALOADER_CREATEDBY_NAME)
			{
				await Hub.PublishAsync(new InventoryItemTypeChanged
				{
					ID = e.ID
				});
			}
		}

		public async Task Apply(ItemAssignedToGroup e, string tenantCode)
		{
			await Rebuild(e.AggregateID, tenantCode, e.CreatedBy, CancellationToken.None);

			if (e.CreatedBy != Constants.DATALOADER_CREATEDBY_NAME)
			{
				await Hub.PublishAsync(new InventoryItemTypeChanged
				{
					ID = e.ID
				});
			}
		}

		/// <summary>
		/// Par and reorder-point quantities come from the replayed aggregate, not from this event.
		/// </summary>
		public async Task Apply(ItemQuantityConfigurationChanged e, string tenantCode)
		{
			await Rebuild(e.AggregateID, tenantCode, e.CreatedBy, CancellationToken.None);

			if (e.CreatedBy != Constants.DATALOADER_CREATEDBY_NAME)
			{
				await Hub.PublishAsync(new InventoryItemTypeChanged
				{
					ID = e.ID
				});
			}
		}

		public async Task Apply(ItemUnitChanged e, string tenantCode)
		{
			await Rebuild(e.AggregateID, tenantCode, e.CreatedBy, CancellationToken.None);

			if (e.CreatedBy != Constants.DATALOADER_CREATEDBY_NAME)
			{
				await Hub.PublishAsync(new InventoryItemTypeChanged
				{
					ID = e.ID
				});
			}
		}

		/// <summary>
		/// Archiving keeps the row, and the rebuilt row carries IsArchived from the aggregate.
		/// </summary>
		public async Task Apply(ItemArchived e, string tenantCode)
		{
			await Rebuild(e.AggregateID, tenantCode, e.CreatedBy, CancellationToken.None);

			if (e.CreatedBy != Constants.DATALOADER_CREATEDBY_NAME)
			{
				await Hub.PublishAsync(new InventoryItemTypeChanged
				{
					ID = e.ID
				});
			}
		}

		public async Task Apply(ItemSorted e, string tenantCode)
		{
			await Rebuild(e.AggregateID, tenantCode, e.CreatedBy, CancellationToken.None);

			if (e.CreatedBy != Constants.DATALOADER_CREATEDBY_NAME)
			{
				await Hub.PublishAsync(new InventoryItemTypeChanged
				{
					ID = e.ID
				});
			}
		}

		/// <summary>
		/// The same rebuild-then-notify pattern applies, with Cost read from the replayed
		/// aggregate.
		/// </summary>
		public async Task Apply(ItemCostChanged e, string tenantCode)
		{
			await Rebuild(e.AggregateID, tenantCode, e.CreatedBy, CancellationToken.None);

			if (e.CreatedBy != Constants.DATALOADER_CREATEDBY_NAME)
			{
				await Hub.PublishAsync(new InventoryItemTypeChanged
				{
					ID = e.ID
				});
			}
		}

		public async Task Apply(ItemSKUChanged e, string tenantCode)
		{
			await Rebuild(e.AggregateID, tenantCode, e.CreatedBy, CancellationToken.None);

			if (e.CreatedBy != Constants.DATALOADER_CREATEDBY_NAME)
			{
				await Hub.PublishAsync(new InventoryItemTypeChanged
				{
					ID = e.ID
				});
			}
		}

		/// <summary>
		/// Removes the row by aggregate ID and publishes no notification. A null repository for the
		/// tenant is logged as a warning rather than thrown.
		/// </summary>
		public async Task Apply(ItemDeleted e, string tenantCode)
		{
			var repo = await _repositoryCacheInventoryItemType.GetRepositoryForTenant(tenantCode);
			if (repo is not null)
			{
				await repo.Delete(e.AggregateID);
			}
			else
			{
				_errorLogger.AddWarningToErrorLog($"Could not find repository '{nameof(_repositoryCacheInventoryItemType)}' for tenant '{tenantCode}'", LogMetaData.Create(tenantCode));
			}
		}
	}
}
