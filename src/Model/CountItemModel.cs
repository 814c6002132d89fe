/*
 * Holds one item's state within a counting session. The quantity is kept as the text the user
 * typed, and ItemQuantity parses that text on every read. An item counts as counted only once the
 * text holds a number.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Inventory.Core.Model
{
    public class CountItemModel
    {
        [Required]
        public required Guid CountingSessionID { get; set; }

        [Required]
        public required Guid InventoryItemID { get; set; }

        public string ItemName { get; set; }

        public decimal? ItemQuantity
        {
            get
            {
                // Trailing dots are dropped before parsing, so "12." reads as 12, while null,
                // empty or "." alone gives null. Any other non-numeric text makes decimal.Parse
                // throw.
                var trimmedValue = ItemQuantityDisplayString?.TrimEnd('.');
                if (!string.IsNullOrEmpty(trimmedValue))
                {
                    return decimal.Parse(trimmedValue);
                }
                return null;
            }
                }

        public string ItemQuantityDisplayString { get; set; }

        public string Unit { get; set; }

        public string CompositeKey => ItemName + "-" + Unit;
        public string LocationFriendlyID { get; set; }
        public int SortNumber { get; set; }
        /// <summary>
        /// Note that group or item results may be paged independently, so ItemIndex is only reliable within a sorted grouping.
        /// </summary>
        public int ItemIndex { get; set; }
        public decimal ParQuantity { get; set; }
        public string PreferredVendor { get; set; }
        public bool IsPartialCount { get; set; }

        public bool IsItemCounted()
        {
            return ItemQuantity != null;
        }

        public CountItemModel()
        {
        }

        /// <summary>
        /// SetsRequiredMembers lets this constructor satisfy both required IDs without an object
        /// initializer.
        /// </summary>
        [SetsRequiredMembers]
        public CountItemModel(Guid countingSessionID, Guid inventoryItemID)
        {
            CountingSessionID = countingSessionID;
            InventoryItemID = inventoryItemID;
        }
    }
}
