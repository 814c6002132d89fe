/*
 * Pairs a group's friendly ID with the count items listed under it.
 */
namespace Inventory.Core.Model
{
    public class GroupWithCountItemModels
    {
        public string FriendlyID { get; set; }

        public List<CountItemModel> Items { get; set; }
    }
}
