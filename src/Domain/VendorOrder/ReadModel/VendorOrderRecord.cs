/*
 * Read-model shapes for vendor orders. VendorOrderRecord is a persisted order row whose items are
 * stored as a JSON string. FulfillmentOrderReportData builds a per-location fulfilment view from a
 * VendorOrder aggregate and a LocationRecord, and the remaining classes are flat item rows for
 * reports.
 */
using B3.Data.Core;
using B3.Data.Core.DapperContrib;
using Inventory.Core.Adapters;
using Inventory.Core.Domain.Location.ReadModel;
using Inventory.Core.Domain.VendorOrder.Model;
using Inventory.Core.Domain.VendorOrder.Model.ValueObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Inventory.Core.Domain.VendorOrder.ReadModel
{
    public class VendorOrderRecord : PersistableEntity
    {
        /// <summary>
        /// Dapper.Contrib ExplicitKey marks _id as a key the caller assigns rather than one the
        /// database generates.
        /// </summary>
        [ExplicitKey]
        public override Guid _id { get; set; }

        /// <summary>
        /// The friendly ID is DateCreated in the sortable "s" pattern, then a pipe, then the vendor
        /// name, so it changes if either value changes.
        /// </summary>
        protected override Func<string> FriendlyIDFunc => () => $"{DateCreated.ToString("s", CultureInfo.CurrentCulture)}|{Vendor}";

        public string Vendor { get; set; }

        public NodaTime.LocalDate OrderDate { get; set; }

        public string Status { get; set; }

        public bool IsVendorOrderPlaced { get; set; }

        public string TiedToLocationFriendlyID { get; set; }

        /// <summary>
        /// The converter reads Items from a JSON string that holds a VendorOrderItem array.
        /// </summary>
        [JsonConverter(typeof(JsonStringToTypeConverter<VendorOrderItem[]>))]
        public ICollection<VendorOrderItem> Items { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime DateUpdated { get; set; }

        public bool IsArchived { get; set; }

        public string CreatedBy { get; set; }

        public string UpdatedBy { get; set; }
    }
	public class FulfillmentOrderReportData
    {
        public Guid VendorOrderAggregateID { get; set; }

        public string LocationFriendlyID { get; set; }

        public string VendorName { get; set; }

        public NodaTime.LocalDate OrderDate { get; set; }
       
        public FulfillmentOrderRecordItem[] Items { get; set; }

        public FulfillmentOrderReportData()
        {

        }

        public FulfillmentOrderReportData(VendorOrder.Model.VendorOrder vendorOrder, LocationRecord locationRecord)
        {
            VendorOrderAggregateID = vendorOrder.AggregateID;
            LocationFriendlyID = locationRecord.FriendlyID;
            VendorName = vendorOrder.Vendor;
            OrderDate = vendorOrder.OrderDate;

            // Items are looked up with the location's LocationName as the dictionary key; with no
            // entry, the report gets a single placeholder line instead of an empty array.
            if (vendorOrder.ItemAccountingSource.VendorOrderItemsByLocationFriendlyID.ContainsKey(locationRecord.LocationName))
            {
                IDictionary<string, VendorOrderItem> items = vendorOrder.ItemAccountingSource.VendorOrderItemsByLocationFriendlyID[locationRecord.LocationName];

                // Math.Round with ToPositiveInfinity rounds to whole units and only moves exact
                // halves upward: 2.5 becomes 3, 2.4 becomes 2.
                Items = items.Values.Select(x => new FulfillmentOrderRecordItem {
                    ItemName = x.ItemName,
                    OrderQuantity= Math.Round(x.Quantity, MidpointRounding.ToPositiveInfinity),
                    Unit = x.Unit
                }).ToArray();
            }
            else
            {
                // The placeholder sets no quantity or unit, so its OrderQuantity is 0 and its Unit
                // is null.
                Items = new[] { new FulfillmentOrderRecordItem() { ItemName = $"NO ITEMS FOUND IN VENDOR ORDER"} };
            }
        }

    }
    public class FulfillmentOrderRecordItem
    {
        public string ItemName { get; set; }

        public decimal OrderQuantity { get; set; }

        public string Unit { get; set; }
    }

    public class VendorOrderReportData
    {
        public string VendorName { get; set; }

        public NodaTime.LocalDate OrderDate { get; set; }

        public VendorOrderRecordItem[] VendorOrderRecordItemWithStocks { get; set; }

        public string TiedToLocationFriendlyID { get; set; }
    }

    public class VendorOrderRecordItem
    {
        public Guid _id { get; set; }

        public string Vendor { get; set; }
        public NodaTime.LocalDate OrderDate { get; set; }

        [JsonIgnore]
        public string OrderDateAsString => OrderDate.ToString("d", CultureInfo.CurrentCulture);
        public string ItemKey { get; set; }
        public string ItemName { get; set; }

        public int ItemSortNumber { get; set; }

        public string ItemSKU { get; set; }

        public decimal OrderQuantity { get; set; }
        public string UnitOfTheItemOrdered { get; set; }
    }
}
