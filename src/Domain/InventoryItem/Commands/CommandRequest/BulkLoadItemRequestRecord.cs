/*
 * Row shape for bulk-loading inventory items. Name is required. ParQuantity and
 * ReorderPointQuantity are non-nullable decimals, so Required is satisfied by their default of 0,
 * and an omitted quantity validates as zero.
 */
using System;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Inventory.Core.Domain.InventoryItem.Commands.CommandRequest
{
    public class BulkLoadItemRequestRecord
    {
        public Guid ID { get; set; }
        public string CreatedBy { get; set; }
        [Required]
        public string Name { get; set; }
        [Required]
        public decimal ParQuantity { get; set; }
        [Required]
        public decimal ReorderPointQuantity { get; set; }
        public string SKU { get; set; }
        public string LocationFriendlyID { get; set; }
        public string PreferredVendor { get; set; }
        public string GroupName { get; set; }
        public string Unit { get; set; }
        public decimal Cost { get; set; }
        public int SortNumber { get; set; }
    }
}
