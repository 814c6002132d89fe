/*
 * A read-model row holding one count of an inventory item at a location. It is keyed by an
 * explicit GUID and linked to the item's aggregate.
 */
using B3.Data.Core;
using B3.Data.Core.DapperContrib;
using Inventory.Core.Domain.InventoryItem.Model;
using System.Globalization;

namespace Inventory.Core.Domain.InventoryItem.ReadModel;

public class InventoryItemCountHistory : PersistableEntity
{
  [ExplicitKey]
  public override Guid _id { get; set; }
  public Guid InventoryItemAggregateID { get; set; }

  /// <summary>
  /// The "s" pattern gives a sortable timestamp that does not depend on culture, so counts of the
  /// same item get friendly IDs that differ by count time.
  /// </summary>
  protected override Func<string> FriendlyIDFunc => () => DateCounted.ToString("s", CultureInfo.CurrentCulture) + "|" + Model.InventoryItem.GetFriendlyID(LocationFriendlyID, InventoryItemName, Unit);

  public string LocationFriendlyID { get; set; }
  public string InventoryItemName { get; set; }
  public decimal Qty { get; set; }
  public string Unit { get; set; }
  public DateTime DateCounted { get; set; }
  public DateTime DateCreated { get; set; }
}
