/*
 * Handles ItemDeleted by asking the factory for an event store for the event's tenant. It then
 * deletes the InventoryItem aggregate whose ID the event carries. If the factory returns null, the
 * event is dropped without logging or an exception.
 */
using B3.Common.Logging;
using B3.CQRS.Core.EventStore;
using B3.CQRS.Core.ReadModel;
using Inventory.Core.Domain.InventoryItem.Events;
using Inventory.Core.Domain.InventoryItem.Model;

namespace Inventory.Core.Domain.ProcessManagers;

public class InventoryItemSpecialOperations : ISubscribeToAsync<ItemDeleted>
{
  readonly IEventStoreFactory _eventStoreFactory;
  readonly IErrorLogger _errorLogger;
  public InventoryItemSpecialOperations(IEventStoreFactory eventStoreFactory, IErrorLogger errorLogger)
  {
    _eventStoreFactory = eventStoreFactory;
    _errorLogger = errorLogger;
  }

  public async Task Apply(ItemDeleted e, string tenantCode)
  {
    var eventStore = await _eventStoreFactory.Create(tenantCode, "", _errorLogger, true);
    if (eventStore != null)
    {
      await eventStore.DeleteAggregate<InventoryItem.Model.InventoryItem>(e.AggregateID, tenantCode);
    }
  }
}
