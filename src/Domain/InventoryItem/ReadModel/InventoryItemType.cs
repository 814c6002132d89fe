using B3.Data.Core;
using B3.Data.Core.DapperContrib;
using Inventory.Core.Domain.InventoryItem.Model;
using System.ComponentModel.DataAnnotations;

namespace Inventory.Core.Domain.InventoryItem.ReadModel;

/// <summary>
/// Represents an inventory item with its name and its unit; it does not have an amount counted.
/// It doesn't track current stock, it tracks the item and its other inventory item info.
/// </summary>
public class InventoryItemType : PersistableEntity
{
  [Required]
  [ExplicitKey]
  public override Guid _id { get; set; }
  public Guid InventoryItemAggregateID { get; set; }
  /// <summary>
  /// The friendly ID is made from the location, the name and the unit. GetKey below leaves out the
  /// location.
  /// </summary>
  protected override Func<string> FriendlyIDFunc => () => InventoryItem.Model.InventoryItem.GetFriendlyID(LocationFriendlyID, Name, Unit);

  public string Name { get; set; }
  public string Unit { get; set; }
  public string SKU { get; set; }
  public decimal ParQuantity { get; set; }
  /// <summary>
  /// This is the reorder threshold, compared with ParQuantity.
  /// </summary>
  public decimal ReorderPointQuantity { get; set; }
  public string LocationFriendlyID { get; set; }
  public string PreferredVendor { get; set; }
  public string GroupName { get; set; }
  public int SortNumber { get; set; }
  public decimal Cost { get; set; }
  public bool IsArchived { get; set; }
  public DateTime DateUpdated { get; set; }

  public string CreatedBy { get; set; }
  public string UpdatedBy { get; set; }

  /// <summary>
  /// Both parts are trimmed, so "Milk " and "Milk" give the same key. A null Name or Unit throws an
  /// exception.
  /// </summary>
  internal string GetKey()
  {
    return Name.Trim() + "-" + Unit.Trim();
  }
}
