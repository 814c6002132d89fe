/*
 * Carries one updated count item with a whole-number percent of items counted.
 */
namespace Inventory.Core.Model
{
    public class GroupedItemUpdated
    {
        public CountItemModel TheUpdatedItem { get; set; }

        public int PercentCompleteOfItemsCounted { get; set; }
    }
}
