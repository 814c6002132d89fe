/*
 * Keeps the vendor order read model in step with the event-sourced vendor order aggregate. Every
 * subscribed event calls Rebuild, which loads the aggregate's current state from the tenant's
 * event store and upserts a complete record built from it. Events differ only in which audit field
 * receives the event's user: creation sets CreatedBy, and all others set UpdatedBy and carry
 * CreatedBy over from the stored record. Each event therefore rewrites the whole record from
 * aggregate state, not just the part that the event changed.
 */
using B3.CQRS.Core.EventStore;
using B3.CQRS.Core.ReadModel;
using B3.Data.Core.Repositories;
using Inventory.Core.Domain.VendorOrder.Commands;
using Inventory.Core.Domain.VendorOrder.Events;
using Inventory.Core.Domain.VendorOrder.Model;
using B3.Data.Core;
using B3.CQRS.Core.Base;
using B3.Common.Logging;

namespace Inventory.Core.Domain.VendorOrder.ReadModel.WriteHandlers;

public class VendorOrderRecordWriteHandler(IEntityRepositoryCache<VendorOrderRecord, Guid> repositoryCache,
    IEventStoreFactory eventStoreFactory, IErrorLogger errorLogger) : ISubscribeToAsync<VendorOrderCreated>,
    ISubscribeToAsync<NewItemAddedToVendorOrder>,
    ISubscribeToAsync<VendorOrderPlaced>,
    ISubscribeToAsync<VendorOrderItemQuantitiesAdjusted>,
    ISubscribeToAsync<VendorOrderItemQuantityAdjusted>
{
    /// <summary>
    /// createdBy is the event's user, and isVendorOrderCreated decides which audit field it fills.
    /// The cancellation token is passed only to the aggregate load.
    /// </summary>
    public async Task Rebuild(Guid aggregateID, string tenantCode, string createdBy, bool isVendorOrderCreated, CancellationToken cancellationToken)
    {
        var repository = await repositoryCache.GetRepositoryForTenant(tenantCode); 
        var eventStore = await eventStoreFactory.Create(tenantCode, "", errorLogger); 

        var aggregate = await AggregateFactory.GetHydratedAggregate<Inventory.Core.Domain.VendorOrder.Model.VendorOrder>(aggregateID, tenantCode, eventStore, cancellationToken);

        // An aggregate whose AggregateID is still the default Guid is treated as never created, so
        // an exception is thrown and nothing is written.
        if (aggregate.AggregateID == default)
        {
            throw new Exception($"No active vendor order found for id '{aggregateID}'.  You must use {nameof(CreateVendorOrder)} command first.");
        }
            
        // Every field is copied from the hydrated aggregate rather than the event, including both
        // timestamps and the items.
        var record = new VendorOrderRecord()
        {
            _id = aggregateID,
            DateUpdated = aggregate.DateUpdated,
            DateCreated = aggregate.DateCreated,
            OrderDate = aggregate.OrderDate,
            Status = aggregate.Status.ToString(),
            IsVendorOrderPlaced = aggregate.IsVendorOrderPlaced,
            IsArchived = aggregate.IsArchived,
            Items = aggregate.GetItems(true),
            Vendor = aggregate.Vendor,
            TiedToLocationFriendlyID = aggregate.TiedToLocationFriendlyID
        };

        // Only the creation event sets CreatedBy; every other event sets UpdatedBy and keeps the
        // stored record's CreatedBy.
        if (isVendorOrderCreated)
        {
            record.CreatedBy = createdBy;
        }
        else
        {
            record.UpdatedBy = createdBy;
            // Reading the stored record keeps the original creator across rebuilds. If no record
            // is stored yet, ?. leaves CreatedBy null.
            record.CreatedBy = (await repository.GetByID(aggregateID))?.CreatedBy;
        }

        // Upsert replaces the record by _id.
        await repository.Upsert(record);
    }

    public async Task Apply(VendorOrderCreated e, string tenantCode)
    {
        // Passing true makes the event's user the record's creator.
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy, true, CancellationToken.None);
    }

    public async Task Apply(NewItemAddedToVendorOrder e, string tenantCode)
    {
        // This event and the remaining ones all rebuild with false, so their user is recorded only
        // as UpdatedBy.
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy, false, CancellationToken.None);
    }

    public async Task Apply(VendorOrderPlaced e, string tenantCode)
    {
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy, false, CancellationToken.None);
    }

    public async Task Apply(VendorOrderItemQuantitiesAdjusted e, string tenantCode)
    {
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy, false, CancellationToken.None);
    }

    public async Task Apply(VendorOrderItemQuantityAdjusted e, string tenantCode)
    {
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy, false, CancellationToken.None);
    }
}
