/*
 * Command that sets an item's place in the sort order through SortNumber.
 */
using B3.CQRS.Core.Base;

namespace Inventory.Core.Domain.InventoryItem.Commands
{
    public class SortItem : DomainCommand
    {
        public int SortNumber { get; set; }
    }
}
