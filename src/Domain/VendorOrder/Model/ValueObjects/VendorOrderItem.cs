/*
 * An order line of name, quantity, unit and add date, identified within an order by a key built
 * from its name and unit.
 */
using B3.CQRS.Core.Base;
using Newtonsoft.Json;
using System;

namespace Inventory.Core.Domain.VendorOrder.Model.ValueObjects
{
    public class VendorOrderItem : ValueObject<VendorOrderItem>
    {
        public string ItemName { get; set; }
        public decimal Quantity { get; set; }
        public string Unit { get; set; }
        public DateTime DateAddedToVendorOrder { get; set; }

        public VendorOrderItem() { }

        public VendorOrderItem(string itemName, decimal quantity, string unit, DateTime dateAddedToVendorOrder)
        {
            this.ItemName = itemName;
            this.Quantity = quantity;
            this.Unit = unit;
            this.DateAddedToVendorOrder = dateAddedToVendorOrder;
        }

        /// <summary>
        /// Key is derived rather than serialized, so it is rebuilt from name and unit after
        /// loading; for example, 'Flour' in 'kg' gives 'Flour-kg'.
        /// </summary>
        [JsonIgnore]
        public string Key
        {
            get => CreateKey(this.ItemName, this.Unit);
        }

        internal static string CreateKey(string itemName, string unit)
        {
            return $"{itemName}-{unit}";
        }
    }
}
