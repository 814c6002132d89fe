/*
 * Tests the item and vendor-order aggregates directly. ItemWith applies an ItemAdded to a new
 * item, and Counted handles a CountItem and returns the names of the events it yields. Vendor
 * orders are built by applying events one at a time.
 */
using Inventory.Core.Domain.InventoryItem.Commands;
using Inventory.Core.Domain.InventoryItem.Events;
using Inventory.Core.Domain.VendorOrder.Events;
using Inventory.Core.Domain.VendorOrder.Model.ValueObjects;
using Item = Inventory.Core.Domain.InventoryItem.Model.InventoryItem;
using Order = Inventory.Core.Domain.VendorOrder.Model.VendorOrder;

namespace Inventory.Core.Tests;

/// <summary>The aggregates' own rules, through Handle and Apply.</summary>
public class DomainRuleTests
{
    private static Item ItemWith(decimal par, decimal reorderPoint)
    {
        var item = new Item();
        item.Apply(new ItemAdded { AggregateID = Guid.NewGuid(), Name = "Limes", Unit = "case", LocationFriendlyID = "Bar", ParQuantity = par, ReorderPointQuantity = reorderPoint, PreferredVendor = "Fresh" });
        return item;
    }

    private static List<string> Counted(Item item, decimal quantity, bool isFinal = true) =>
        item.Handle(new CountItem { Qty = quantity, Unit = "case", LocationFriendlyID = "Bar", CountingSessionID = Guid.NewGuid(), IsFinalSubmitCount = isFinal }).Select(e => e.GetType().Name).ToList();

    [Fact]
    public void A_reorder_is_signalled_for_a_final_count_at_or_below_the_reorder_point_and_below_par()
    {
        // At par 10 and reorder point 4, a final count of 4 signals a reorder and 5 does not. A
        // non-final count never does, and neither does a count of 0 against par 0.
        Assert.Equal(["ItemCounted", "ItemCountWasBelowReorderPoint"], Counted(ItemWith(10, 4), 4));
        Assert.Equal(["ItemCounted"], Counted(ItemWith(10, 4), 5));
        Assert.Equal(["ItemCounted"], Counted(ItemWith(10, 4), 2, isFinal: false));
        Assert.Equal(["ItemCounted"], Counted(ItemWith(0, 0), 0));
        // A negative par is refused when the ItemAdded is applied.
        Assert.Throws<ArgumentException>(() => ItemWith(-1, 0));
    }

    [Fact]
    public void Vendor_order_items_keep_the_latest_add_per_location_and_sum_locations_before_adjustments()
    {
        var order = new Order();
        order.Apply(new VendorOrderCreated { AggregateID = Guid.NewGuid(), Vendor = "Fresh", Created = DateTime.UtcNow });
        Assert.Empty(order.GetItems());
        // Bar's later 5 replaces its 3 and Patio's 2 is added, giving 7 before adjustment; the
        // adjustment to 6 then wins.
        foreach (var (location, quantity) in new[] { ("Bar", 3m), ("Bar", 5m), ("Patio", 2m) })
        {
            order.Apply(new NewItemAddedToVendorOrder { ItemName = "Limes", Unit = "case", LocationFriendlyID = location, RequestedQuantity = quantity, Created = DateTime.UtcNow });
        }
        order.Apply(new VendorOrderItemQuantityAdjusted { Item = new VendorOrderItem("Limes", 6, "case", DateTime.UtcNow) });

        Assert.Equal(6, order.GetItems().Single().Quantity);
        Assert.Equal(7, order.GetItems(shouldFactorInQuantityAdjustments: false).Single().Quantity);
        // An order with no VendorOrderCreated applied throws a plain Exception from GetItems.
        Assert.Throws<Exception>(() => new Order().GetItems());
    }
}
