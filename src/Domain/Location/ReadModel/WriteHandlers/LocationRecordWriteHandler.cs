using B3.Common.Logging;
using B3.CQRS.Core.Base;
using B3.CQRS.Core.EventStore;
using B3.CQRS.Core.ReadModel;
using B3.Data.Core.Repositories;
using Inventory.Core.Domain.Location.Commands;
using Inventory.Core.Domain.Location.Events;

namespace Inventory.Core.Domain.Location.ReadModel.WriteHandlers;

/// <summary>
/// Keeps one LocationRecord per location current by rebuilding the whole record from the event
/// stream on every subscribed event, rather than patching fields from the event payload.
/// </summary>
public class LocationRecordWriteHandler(IEntityRepositoryCache<LocationRecord, Guid> repositoryCache,
    IEventStoreFactory eventStoreFactory, IErrorLogger errorLogger) : ISubscribeToAsync<LocationEstablished>,
    ISubscribeToAsync<LocationConfigurationChanged>
{
    /// <summary>
    /// Replays the aggregate and overwrites the stored record, keyed by the location's aggregate ID.
    /// </summary>
    public async Task Rebuild(Guid aggregateID, string tenantCode, CancellationToken cancellationToken)
    {
        var repository = await repositoryCache.GetRepositoryForTenant(tenantCode);
        var eventStore = await eventStoreFactory.Create(tenantCode, "", errorLogger);

        var aggregate = await AggregateFactory.GetHydratedAggregate<Model.Location>(aggregateID, tenantCode, eventStore, cancellationToken);

        // A default AggregateID means no events were found for this id, so there is nothing to
        // project.
        if (aggregate.AggregateID == default)
        {
            throw new Exception($"No location found for id '{aggregateID}'.  You must use {nameof(EstablishLocation)} command first.");
        }

        await repository.Upsert(new LocationRecord(aggregateID, aggregate.LocationName)
        {
            TimeZone = aggregate.TimeZone,
            VendorOrderNotificationMode = aggregate.VendorOrderNotificationMode
        });
    }

    public async Task Apply(LocationEstablished e, string tenantCode)
    {
        await Rebuild(e.AggregateID, tenantCode, CancellationToken.None);
    }

    public async Task Apply(LocationConfigurationChanged e, string tenantCode)
    {
        await Rebuild(e.AggregateID, tenantCode, CancellationToken.None);
    }
}
