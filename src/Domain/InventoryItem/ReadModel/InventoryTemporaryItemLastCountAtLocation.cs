using B3.Data.Core;
using B3.Data.Core.DapperContrib;
using Inventory.Core.Domain.InventoryItem.Model;
using System.ComponentModel.DataAnnotations;

namespace Inventory.Core.Domain.InventoryItem.ReadModel;

/// <summary>
/// This keeps track of last quantity counted for an inventory item on the CurrentCountingSession.
/// This record is deleted and moved to other read models when submitted finally.
/// </summary>
public class InventoryTemporaryItemLastCountAtLocation : PersistableEntity
{
  [Required]
  [ExplicitKey]
  public override Guid _id { get; set; }

  /// <summary>
  /// Ties this row to a counting session. Rows are deleted per location when the final submission
  /// is made.
  /// </summary>
  [Required]
  public Guid CountingSessionID { get; set; }

  [Required]
  public Guid InventoryItemAggregateID { get; set; }

  protected override Func<string> FriendlyIDFunc => () => InventoryItem.Model.InventoryItem.GetFriendlyID(LocationFriendlyID, InventoryItemName, Unit);

  public string LocationFriendlyID { get; set; }
  public string InventoryItemName { get; set; }
  public decimal Qty { get; set; }
  public string Unit { get; set; }
  /// <summary>
  /// Partial counts are stored here, but final submission does not send them as counts.
  /// </summary>
  public bool IsPartialCount { get; set; }

  public DateTime DateUpdated { get; set; }

  public string CreatedBy { get; set; }
  public string UpdatedBy { get; set; }
}
