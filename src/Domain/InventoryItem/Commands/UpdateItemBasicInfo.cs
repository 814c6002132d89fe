/*
 * Command changing an item's name, SKU, location and unit. Only Name is marked required for
 * validation; the other fields may be left empty.
 */
using B3.CQRS.Core.Base;
using System.ComponentModel.DataAnnotations;

namespace Inventory.Core.Domain.InventoryItem.Commands
{
    public class UpdateItemBasicInfo : DomainCommand
    {
        [Required]
        public string Name { get; set; }

        public string SKU { get; set; }

        public string LocationFriendlyID { get; set; }
        
        public string Unit { get; set; }
    }
}
