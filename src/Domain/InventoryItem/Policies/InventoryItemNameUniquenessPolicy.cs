/*
 * Rejects adding an item whose friendly ID, built from location, name and unit, already exists in
 * the tenant's item-type read model. The check runs after the command's new events have been
 * applied to the aggregate, and only when the produced event is an ItemAdded. For any other event
 * the policy does nothing.
 */
using B3.Common.ErrorHandling.Exceptions;
using B3.CQRS.Core.Base;
using B3.CQRS.Core.CQRS;
using Inventory.Core.Domain.InventoryItem.Commands;
using Inventory.Core.Domain.InventoryItem.Events;
using Inventory.Core.Domain.InventoryItem.Model;
using Inventory.Core.Domain.InventoryItem.ReadModel.QueryHandlers;

namespace Inventory.Core.Domain.InventoryItem.Policies
{
	public class InventoryItemNameUniquenessPolicy : CommandPolicyBase<AddItem, Model.InventoryItem>
	{
		private readonly IInventoryItemTypeQueryHandler _query;

		public InventoryItemNameUniquenessPolicy(IInventoryItemTypeQueryHandler query)
		{
			_query = query;
		}

		public override async Task CheckAsync(AddItem command, Model.InventoryItem aggregateAfterApplyingNewEvents, DomainEvent newlyProducedEvent, string tenantCode, CancellationToken ct)
		{
			// Matches on the runtime type's simple name, so only an event class named ItemAdded
			// triggers the lookup.
			if (newlyProducedEvent.GetType().Name == nameof(ItemAdded))
			{
				var id = Model.InventoryItem.GetFriendlyID(command.LocationFriendlyID, command.Name, command.Unit);
				// The lookup reads the read model, so a duplicate is caught only once the earlier
				// item has been written there.
				var existing = await _query.GetByFriendlyID(id, tenantCode, ct);
				if (existing is not null)
				{
					throw new SimpleFriendlyException($"Item '{command.Name}' already exists at location '{command.LocationFriendlyID}'.", $"Use a unique name per location.");
				}
			}

		}
	}
}
