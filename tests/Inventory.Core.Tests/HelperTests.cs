/*
 * Tests small helpers without any store: splitting items by unit, parsing a count's display
 * string, the embedded localized strings, the queue-name and time helpers, and the mapping and
 * equality of location records and vendors.
 */
using System.Reflection;
using Inventory.Core.Configuration;
using Inventory.Core.Domain;
using Inventory.Core.Domain.InventoryItem.ReadModel;
using Inventory.Core.Domain.Location.ReadModel;
using Inventory.Core.Extensions;
using Inventory.Core.Model;
using Inventory.Core.Resources;
using Inventory.Core.SystemFunctions;
using NodaTime;

namespace Inventory.Core.Tests;

public class HelperTests
{
    [Fact]
    public void Count_item_models_and_item_types_are_split_by_unit_and_the_quantity_read_from_its_display_string()
    {
        // The comma-separated unit gives one count model per unit, each copying the session, item
        // ID, name, par and sort number.
        var item = new InventoryItemType { _id = Guid.NewGuid(), Name = "Limes", Unit = "case,bag", LocationFriendlyID = "Bar", ParQuantity = 4, SortNumber = 2 };
        var session = Guid.NewGuid();

        Assert.Equal(["case", "bag"], item.GetCountItemModelsByUnit(session).Select(m => m.Unit));
        Assert.All(item.GetCountItemModelsByUnit(session), m => Assert.Equal((session, item._id, "Limes", 4m, 2), (m.CountingSessionID, m.InventoryItemID, m.ItemName, m.ParQuantity, m.SortNumber)));
        Assert.Equal(["case", "bag"], item.GetItemsByUnit().Select(i => i.Unit));
        // A null unit yields one model with an empty unit, and GetItemsByUnit returns the item
        // itself.
        item.Unit = null;
        Assert.Equal([""], item.GetCountItemModelsByUnit(session).Select(m => m.Unit));
        Assert.Same(item, item.GetItemsByUnit().Single());

        // The trailing dot still parses as 12. An empty string gives null, and non-numeric text
        // throws FormatException on read.
        var model = new CountItemModel(session, item._id) { ItemQuantityDisplayString = "12." };
        Assert.Equal(12m, model.ItemQuantity);
        Assert.True(model.IsItemCounted());
        model.ItemQuantityDisplayString = "";
        Assert.Null(model.ItemQuantity);
        model.ItemQuantityDisplayString = "twelve";
        Assert.Throws<FormatException>(() => model.ItemQuantity);
    }

    [Fact]
    public void Every_localized_string_comes_from_the_embedded_resource()
    {
        var strings = typeof(LocalizedStrings).GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string)).ToList();

        // There are 53 public static string properties, none of them empty, so adding or removing
        // a string changes this count.
        Assert.Equal(53, strings.Count);
        Assert.All(strings, p => Assert.False(string.IsNullOrEmpty((string)p.GetValue(null)), p.Name));
        Assert.Equal(("Save", "Reset Today's Data", "Add new items to this {0} ({1})?"), (LocalizedStrings.ButtonAddItem, LocalizedStrings.DangerZoneResetTodaysData, LocalizedStrings.AssignToGroupConfirmation));
    }

    [Fact]
    public void Helpers_build_queue_names_local_times_and_dates()
    {
        // The prefix and the tenant are joined with a dash and lowercased.
        Assert.Equal("d365comm-acme", new Dynamics365Configuration { QueueNamePrefix = "D365comm" }.BuildTenantCommunicationQueueName("ACME"));
        // 300 is taken as minutes behind UTC, so the result should be within a minute of UTC minus
        // 5 hours.
        Assert.InRange(new DateTimeHelper().GetCurrentLocalDateTime(300), DateTime.UtcNow.AddHours(-5).AddMinutes(-1), DateTime.UtcNow.AddHours(-5).AddMinutes(1));
        // One minute before midnight UTC still maps to the same date.
        Assert.Equal(new LocalDate(2026, 2, 28), new DateTime(2026, 2, 28, 23, 59, 0, DateTimeKind.Utc).ToLocalDate());
    }

    [Fact]
    public void Location_records_map_from_raw_data_and_are_equal_by_ID_and_vendors_by_code_email_ID_and_name()
    {
        var id = Guid.NewGuid();
        var mapped = LocationRecord.MapLocationFromRawData(new Dictionary<string, object>
        {
            ["_id"] = id.ToString(), ["LocationName"] = "Bar", ["TimeZone"] = "UTC", [Constants.VendorOrderNotificationModeColumnName] = "ByLocation"
        });
        Assert.Equal((id, "Bar", "UTC", VendorOrderNotificationModes.ByLocation), (mapped.ID, mapped.LocationName, mapped.TimeZone, mapped.VendorOrderNotificationMode));
        // A missing _id and a missing mode fall back to Guid.Empty and Off.
        var empty = LocationRecord.MapLocationFromRawData(new Dictionary<string, object> { ["LocationName"] = null });
        Assert.Equal((Guid.Empty, null, VendorOrderNotificationModes.Off), (empty.ID, empty.LocationName, empty.VendorOrderNotificationMode));
        // Location records compare by ID alone, so a renamed record is still equal.
        Assert.True(mapped == new LocationRecord(id, "Renamed"));
        Assert.NotEqual(mapped, new LocationRecord(Guid.NewGuid(), "Bar"));

        // Vendors that share an ID and code still differ when their email or name differs.
        Vendor vendor(string name, string email) => new() { _id = id, VendorName = name, Code = "F1", Email = email };
        Assert.Equal(vendor("Fresh", "a@b"), vendor("Fresh", "a@b"));
        Assert.True(vendor("Fresh", "a@b") != vendor("Fresh", "c@d"));
        Assert.NotEqual(vendor("Fresh", "a@b"), vendor("Fresher", "a@b"));
    }
}
