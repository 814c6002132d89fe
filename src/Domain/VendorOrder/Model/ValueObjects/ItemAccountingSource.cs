/*
 * Holds the raw inputs from which VendorOrder.GetItems computes order lines: item requests grouped
 * by location and then by item key, and signed quantity adjustments keyed by item key. Both
 * dictionaries start empty.
 */
using System.Collections.Generic;

namespace Inventory.Core.Domain.VendorOrder.Model.ValueObjects
{
    public class ItemAccountingSource
    {
        /// <summary>
        /// Outer key is the location ID from the add-item event; inner key is VendorOrderItem.Key,
        /// so each location holds at most one item per name and unit.
        /// </summary>
        public IDictionary<string /* watchTower-friendlyID */, IDictionary<string /* vendorOrder-itemKey */, VendorOrderItem>> VendorOrderItemsByLocationFriendlyID { get; set; }
        /// <summary>
        /// Signed difference added to an item's merged quantity; each adjustment event overwrites
        /// it rather than adding to it.
        /// </summary>
        public IDictionary<
            string /* item.Key */, 
            decimal /* quantity-adjustment.  Can be negative or positive. */
        > QuantityAdjustmentsByItemKey { get; set; }

        public ItemAccountingSource()
        {
            this.VendorOrderItemsByLocationFriendlyID = new Dictionary<
                string /* watch-tower-structure-key */,
                IDictionary<string /* vendor-order-item-key */, VendorOrderItem>>();

            this.QuantityAdjustmentsByItemKey = new Dictionary<string, decimal>();
        }
    }
}
