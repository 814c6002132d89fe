/*
 * Inventory operations: counting current stock, removing from it, or adding to it, each with
 * display text.
 */
using System.ComponentModel;

namespace Inventory.Core.Model.Inventory.Core.Model;

public enum InventoryMode
{
    [Description("Count Current Inventory")]
    CountCurrentInventory,

    [Description("Remove From Inventory")]
    RemoveFromInventory,

    [Description("Add To Inventory")]
    AddToInventory
}
