/*
 * Builds vendor order report rows by joining stored vendor order records with the tenant's
 * inventory item types, matched by item key. Either one order, chosen by ID, or every placed order
 * on a date is expanded into one row per ordered item. Each row carries the item type's name, sort
 * number and SKU. Rows for the same vendor, date and item are then merged, with their quantities
 * summed and rounded up. The two report-data methods wrap these rows with order date and vendor
 * name, and GetMostRecentVendorOrderDate stands apart from the row building.
 */
using Inventory.Core.Domain.InventoryItem.ReadModel.QueryHandlers;
using Inventory.Core.Domain.VendorOrder.Model;
using NodaTime;

namespace Inventory.Core.Domain.VendorOrder.ReadModel.QueryHandlers;

public class VendorOrderReportQuery(IVendorOrderRecordQueryHandler vendorOrderRecordQueryHandler, IInventoryItemTypeQueryHandler inventoryItemTypeQueryHandler)
    : IVendorOrderReportQuery
{
    /// <summary>
    /// Rows for every vendor are built and merged before the vendor filter is applied. Vendor is
    /// part of the grouping key, so filtering after the merge gives the same rows as filtering
    /// first.
    /// </summary>
    public async Task<VendorOrderReportData> GetVendorOrderReportData(LocalDate selectedOrderDate, string tenantCode, string vendorName)
    {
        // The report covers the vendor's placed orders on the date.
        var items = (await GetAllVendorOrderRecordItems(selectedOrderDate, tenantCode)).Where(x => x.Vendor == vendorName).ToArray();

        return new VendorOrderReportData()
        {            
            OrderDate = selectedOrderDate,
            VendorName = vendorName,                        
            VendorOrderRecordItemWithStocks = items
        };
    }

    /// <summary>
    /// The order record is loaded here for the header fields, and GetVendorOrderRecordItems loads
    /// it again by the same ID. TiedToLocationFriendlyID is set only in this report, not in the
    /// date-based one.
    /// </summary>
    public async Task<VendorOrderReportData> GetVendorOrderReportDataForVendorNotification(string tenantCode, Guid vendorOrderID)
    {
        var vendorOrderRecord = await vendorOrderRecordQueryHandler.GetByVendorOrderID(tenantCode, vendorOrderID);
        var items = await GetVendorOrderRecordItems(tenantCode, vendorOrderID);

        return new VendorOrderReportData()
        {
            OrderDate = vendorOrderRecord.OrderDate,
            VendorName = vendorOrderRecord.Vendor,
            VendorOrderRecordItemWithStocks = items,
            TiedToLocationFriendlyID = vendorOrderRecord.TiedToLocationFriendlyID
        };
    }

    public async Task<VendorOrderRecordItem[]> GetVendorOrderRecordItems(string tenantCode, Guid vendorOrderID)
    {
        var vendorOrderRecord = await vendorOrderRecordQueryHandler.GetByVendorOrderID(tenantCode, vendorOrderID);
        // Item types are de-duplicated by key before ToDictionary, which throws on a repeated key.
        // DistinctBy keeps the first type it sees for each key.
        var inventoryItemTypes = (await inventoryItemTypeQueryHandler.GetAll(tenantCode)).DistinctBy(x => x.GetKey()).ToDictionary(x => x.GetKey());

        var vendorOrderRecordItems = new List<VendorOrderRecordItem>();

        // When the tenant has no item types, the loop is skipped and an empty array is returned
        // without an exception, even if the order has items.
        if (inventoryItemTypes.Count > 0)
        {
            foreach (var item in vendorOrderRecord.Items)
            {
                inventoryItemTypes.TryGetValue(item.Key, out var inventoryItem);

                // TryGetValue leaves inventoryItem null for an unknown key, and one unknown item
                // aborts the whole report instead of being skipped.
                if (inventoryItem is null)
                {
                    throw new Exception($"Item '{item.Key}' not found in Inventory Item types.  Could not generated Vendor Order report");
                }                    

                // _id is the item type's ID, not the order's, while Vendor and OrderDate come from
                // the order.
                var vendorOrderReportData = new VendorOrderRecordItem()
                {
                    _id = inventoryItem._id,
                    Vendor = vendorOrderRecord.Vendor,
                    OrderDate = vendorOrderRecord.OrderDate,
                    ItemKey = inventoryItem.GetKey(),
                    ItemName = inventoryItem.Name,
                    ItemSortNumber = inventoryItem.SortNumber,
                    ItemSKU = inventoryItem.SKU,
                    OrderQuantity = item.Quantity,
                    UnitOfTheItemOrdered = item.Unit
                };

                vendorOrderRecordItems.Add(vendorOrderReportData);
            }
        }

        // this is needed for grouping together duplicate items in different locations that use the same item (example: Chips)    
        // using the group by, I sum up the duplicated items and their order quantities 
        var groupedReportItems = vendorOrderRecordItems
            .GroupBy(all => new { all.Vendor, all.OrderDate, all.ItemKey, all.ItemName, all.ItemSortNumber, all.ItemSKU })
            .Select(grouped => new VendorOrderRecordItem()
            {
                _id = grouped.Max(x => x._id),
                Vendor = grouped.Key.Vendor,
                OrderDate = grouped.Key.OrderDate,
                ItemKey = grouped.Key.ItemKey,
                ItemName = grouped.Key.ItemName,
                ItemSortNumber = grouped.Key.ItemSortNumber,
                ItemSKU = grouped.Key.ItemSKU,
                OrderQuantity = Math.Ceiling(grouped.Sum(x => x.OrderQuantity)), // only order up, so no decimals
                UnitOfTheItemOrdered = grouped.Max(x => x.UnitOfTheItemOrdered)
            });

        // Example: two rows for the same item with quantities 1.5 and 2.25 merge into one row with
        // Math.Ceiling(3.75) = 4. The unit becomes the largest of the grouped units, and differing
        // units are not converted before summing.
        return groupedReportItems.ToArray();
    }

    public async Task<VendorOrderRecordItem[]> GetAllVendorOrderRecordItems(LocalDate selectedOrderDate, string tenantCode)
    {
        // Only placed orders on the date are read, across all vendors, and each record's items are
        // flattened into rows by the nested loop below.
        var vendorOrderRecords = await vendorOrderRecordQueryHandler.GetHistoricalForDate(selectedOrderDate, tenantCode);
        var inventoryItemTypes = (await inventoryItemTypeQueryHandler.GetAll(tenantCode)).DistinctBy(x => x.GetKey()).ToDictionary(x => x.GetKey());

        var vendorOrderRecordItems = new List<VendorOrderRecordItem>();

        // As in GetVendorOrderRecordItems, having no item types yields an empty array.
        if (inventoryItemTypes.Count > 0)
        {
            foreach (var record in vendorOrderRecords)
            {
                foreach (var item in record.Items)
                {
                    inventoryItemTypes.TryGetValue(item.Key, out var inventoryItem);

                    if (inventoryItem is null)
                    {
                        throw new Exception($"Item '{item.Key}' not found in Inventory Item types.  Could not generated Vendor Order report");
                    }                    

                    var vendorOrderReportData = new VendorOrderRecordItem()
                    {
                        _id = inventoryItem._id,
                        Vendor = record.Vendor,
                        OrderDate = record.OrderDate,
                        ItemKey = inventoryItem.GetKey(),
                        ItemName = inventoryItem.Name,
                        ItemSortNumber = inventoryItem.SortNumber,
                        ItemSKU = inventoryItem.SKU,
                        OrderQuantity = item.Quantity,
                        UnitOfTheItemOrdered = item.Unit
                    };

                    vendorOrderRecordItems.Add(vendorOrderReportData);
                }
            }
        }

        // this is needed for grouping together duplicate items in different locations that use the same item (example: Chips)    
        // using the group by, I sum up the duplicated items and their order quantities 
        var groupedReportItems = vendorOrderRecordItems
            .GroupBy(all => new { all.Vendor, all.OrderDate, all.ItemKey, all.ItemName, all.ItemSortNumber, all.ItemSKU })
            .Select(grouped => new VendorOrderRecordItem()
            {
                _id = grouped.Max(x => x._id),
                Vendor = grouped.Key.Vendor,
                OrderDate = grouped.Key.OrderDate,
                ItemKey = grouped.Key.ItemKey,
                ItemName = grouped.Key.ItemName,
                ItemSortNumber = grouped.Key.ItemSortNumber,
                ItemSKU = grouped.Key.ItemSKU,
                OrderQuantity = Math.Ceiling(grouped.Sum(x => x.OrderQuantity)), // only order up, so no decimals
                UnitOfTheItemOrdered = grouped.Max(x => x.UnitOfTheItemOrdered)
            });

        // Vendor and OrderDate are in the grouping key, so merging only combines the same item
        // across different orders of one vendor on the selected date.
        return groupedReportItems.ToArray();
    }    

    public async Task<LocalDate> GetMostRecentVendorOrderDate(string tenantCode)
    {
        // The default LocalDate is returned when the handler returns null or the tenant has no
        // placed orders.
        LocalDate mostRecentOrderDate = new();
        
        var vendorOrders = await vendorOrderRecordQueryHandler.GetHistorical(tenantCode);

        if (vendorOrders != null)
        {
            // Sorting descending by OrderDate and taking the first element picks the latest order
            // date. Ties do not matter, because only the date is returned.
            var mostRecentVendorOrder = vendorOrders.OrderByDescending(x => x.OrderDate).FirstOrDefault();

            if (mostRecentVendorOrder != null)
            {
                mostRecentOrderDate = mostRecentVendorOrder.OrderDate;
            }
        }

        return mostRecentOrderDate;
    }
}
