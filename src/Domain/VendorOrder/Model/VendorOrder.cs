/*
 * Event-sourced vendor order: each Handle method checks a command and yields one event, and the
 * matching Apply method folds that event into the order's state. Item requests are stored per
 * location in ItemAccountingSource, and GetItems merges them into one list, summing quantities
 * across locations. Quantity adjustments are stored as differences from that merged, unadjusted
 * quantity, so both adjustment Apply methods call GetItems and only affect items already applied.
 * VendorOrderCreated must be applied first, because it creates the empty item store that the other
 * Apply methods write into.
 */
using B3.CQRS.Core.Base;
using B3.CQRS.Core.CQRS;
using Inventory.Core.Domain.VendorOrder.Commands;
using Inventory.Core.Domain.VendorOrder.Events;
using Inventory.Core.Domain.VendorOrder.Model.ValueObjects;
using NodaTime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Inventory.Core.Domain.VendorOrder.Model
{
    /// <summary>
    /// Implements one command handler and one event applier per operation; within this class the
    /// state properties are set only by the Apply methods.
    /// </summary>
    public class VendorOrder : Aggregate,
        IHandleCommand<CreateVendorOrder>, IHandleCommand<AddItemToVendorOrder>, IHandleCommand<PlaceVendorOrder>,
        IHandleCommand<AdjustVendorOrderItemQuantities>, IHandleCommand<AdjustVendorOrderItemQuantity>,
        IApplyEvent<VendorOrderCreated>, IApplyEvent<NewItemAddedToVendorOrder>, IApplyEvent<VendorOrderPlaced>,
        IApplyEvent<VendorOrderItemQuantitiesAdjusted>, IApplyEvent<VendorOrderItemQuantityAdjusted>
    {
        public string Vendor { get; set; }
        public LocalDate OrderDate { get; set; }
        public OrderStatus Status { get; set; }
        public bool IsVendorOrderPlaced { get; set; }
        public string TiedToLocationFriendlyID { get; set; }
        /// <summary>
        /// Raw per-location requests plus per-key quantity adjustments; it stays null until
        /// VendorOrderCreated is applied.
        /// </summary>
        public ItemAccountingSource ItemAccountingSource { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateUpdated { get; set; }
        public bool IsArchived { get; set; }

        /// <summary>
        /// Builds the current order lines. Within each location it takes the latest item per key,
        /// then sums lines with the same name and unit across locations and keeps the latest add
        /// date, and finally adds stored adjustments if asked. Example: location A asks for 5 kg of
        /// flour and B asks for 3 kg, giving 8; a stored adjustment of +4 returns 12. The returned
        /// items are new objects, so adding an adjustment leaves the stored per-location items
        /// unchanged.
        /// </summary>
        public ICollection<VendorOrderItem> GetItems(bool shouldFactorInQuantityAdjustments = true)
        {
            // No item store and no creation date means the created event was never applied; an
            // item store missing on an otherwise created order yields an empty list instead.
            if (this.ItemAccountingSource == null && this.DateCreated == default)
            {
                throw new Exception($"The vendor order '{this.AggregateID}' is invalid or incomplete.  " +
                                    "There is probably some inconsistency in the database.");
            }

            if (this.ItemAccountingSource == null)
            {
                return [];
            }

            List<VendorOrderItem> mergedVOIs = [];
            // Apply keys each inner dictionary by item key, so each group here holds one item;
            // MaxBy would pick the most recently added item if a group held more.
            foreach (string locationFriendlyID in this.ItemAccountingSource.VendorOrderItemsByLocationFriendlyID.Keys)
            {
                IEnumerable<VendorOrderItem> toMaxedVOIs = this.ItemAccountingSource.VendorOrderItemsByLocationFriendlyID[locationFriendlyID].Values.GroupBy(
                    vos => vos.Key
                ).Select(
                    vosGroup => vosGroup.MaxBy(
                        x => x.DateAddedToVendorOrder
                    )!
                );
                mergedVOIs.AddRange(toMaxedVOIs);
            }

            // Grouping by key, name and unit merges the same item requested by different locations
            // into one line.
            VendorOrderItem[] finalVOIs = mergedVOIs.GroupBy(
                maxVOI => new
                {
                    maxVOI.Key,
                    maxVOI.ItemName,
                    maxVOI.Unit
                }
            ).Select(
                maxVOIGroup => new VendorOrderItem(
                    maxVOIGroup.Key.ItemName,
                    maxVOIGroup.Sum(g => g.Quantity), // Merge order quantities together... this is the "real" order amount...
                    maxVOIGroup.Key.Unit,
                    maxVOIGroup.Max(x => x.DateAddedToVendorOrder) // Furthermore, set the date to the most recent item add date
                )
            ).ToArray();

            // Allow for quantity adjustments, which can increase or decrease quantities...
            if (shouldFactorInQuantityAdjustments)
            {
                // An adjustment for a key not in the list is skipped. Each one stays in effect as
                // new requests change the base quantity: a base of 8 with +4 gives 12, and after
                // another location adds 2, a base of 10 with +4 gives 14.
                foreach (VendorOrderItem item in finalVOIs)
                {
                    if (this.ItemAccountingSource.QuantityAdjustmentsByItemKey.ContainsKey(item.Key))
                    {
                        item.Quantity += this.ItemAccountingSource.QuantityAdjustmentsByItemKey[item.Key];
                    }
                }
            }
            return finalVOIs;
        }

        #region VendorOrderCreated -> Apply

        /// <summary>
        /// Handle methods are iterators, so nothing in them runs, including any checks, until the
        /// returned sequence is enumerated.
        /// </summary>
        public IEnumerable<DomainEvent> Handle(CreateVendorOrder c)
        {
            yield return new VendorOrderCreated()
            {
                ID = Guid.NewGuid(),
                AggregateID = c.AggregateID,
                CreatedBy = c.CreatedBy,
                Created = DateTime.UtcNow,
                Vendor = c.Vendor,
                OrderDate = c.OrderDate,
                TiedToLocationFriendlyID = c.TiedToLocationFriendlyID,
            };
        }

        /// <summary>
        /// Replaces the item store with an empty one, so applying this event again discards earlier
        /// items and adjustments.
        /// </summary>
        public void Apply(VendorOrderCreated e)
        {
            this.AggregateID = e.AggregateID;
            this.Vendor = e.Vendor;
            this.DateUpdated = e.Created;
            this.DateCreated = e.Created;
            this.OrderDate = e.OrderDate;
            this.Status = OrderStatus.New;

            this.ItemAccountingSource = new();
            this.TiedToLocationFriendlyID = e.TiedToLocationFriendlyID;
        }

        #endregion

        #region AddItemToVendorOrder -> Apply

        /// <summary>
        /// Rejects an empty location, name or vendor before emitting the event. Unit is not checked
        /// here; a null Unit is refused when the event is applied. The checks run on first
        /// enumeration, because this method is an iterator.
        /// </summary>
        public IEnumerable<DomainEvent> Handle(AddItemToVendorOrder c)
        {
            if (string.IsNullOrEmpty(c.LocationFriendlyID))
            {
                throw new ArgumentNullException(nameof(AddItemToVendorOrder.LocationFriendlyID));
            }
            if (string.IsNullOrEmpty(c.ItemName))
            {
                throw new ArgumentNullException(nameof(AddItemToVendorOrder.ItemName));
            }
            if (string.IsNullOrEmpty(c.Vendor))
            {
                throw new ArgumentNullException(nameof(AddItemToVendorOrder.Vendor));
            }
            // The item store only exists after VendorOrderCreated was applied, so items cannot be
            // added to an order that was never created.
            if (this.ItemAccountingSource == null)
            {
                throw new Exception($"ItemAccountingSource was null for VendorOrder ID '{this.AggregateID}'." +
                                    $"  Did you call {nameof(VendorOrderCreated)}?");
            }

            // Name, unit and vendor are trimmed so that keys built from them match regardless of
            // surrounding spaces; ' Flour' and 'Flour' give the same key.
            yield return new NewItemAddedToVendorOrder()
            {
                ID = Guid.NewGuid(),
                AggregateID = c.AggregateID,
                CreatedBy = c.CreatedBy,
                Created = DateTime.UtcNow,
                LocationFriendlyID = c.LocationFriendlyID,
                ItemName = c.ItemName?.Trim(),
                RequestedQuantity = c.RequestedQuantity,
                Unit = c.Unit?.Trim(),
                Vendor = c.Vendor?.Trim(),
            };
        }

        /// <summary>
        /// Stores the request under its location, keyed by name and unit. A second request for the
        /// same item at the same location replaces the first rather than adding to it, so 5 then 7
        /// kg leaves 7.
        /// </summary>
        public void Apply(NewItemAddedToVendorOrder e)
        {
            if (e.LocationFriendlyID == null)
            {
                throw new ArgumentNullException(nameof(NewItemAddedToVendorOrder.LocationFriendlyID));
            }
            if (e.ItemName == null)
            {
                throw new ArgumentNullException(nameof(NewItemAddedToVendorOrder.ItemName));
            }
            if (e.Unit == null)
            {
                throw new ArgumentNullException(nameof(NewItemAddedToVendorOrder.Unit));
            }

            // The event's Created time becomes the item's add date, which GetItems uses to pick
            // the latest request and to date merged lines.
            VendorOrderItem vos = new VendorOrderItem(e.ItemName, e.RequestedQuantity, e.Unit, e.Created);

            if (!this.ItemAccountingSource.VendorOrderItemsByLocationFriendlyID.ContainsKey(e.LocationFriendlyID))
            {
                this.ItemAccountingSource.VendorOrderItemsByLocationFriendlyID.Add(
                    e.LocationFriendlyID, new Dictionary<string, VendorOrderItem>()
                );
            }
            this.ItemAccountingSource.VendorOrderItemsByLocationFriendlyID[e.LocationFriendlyID][vos.Key] = vos;
            // Any item add sets the status to Active, including after the order was placed.
            this.Status = OrderStatus.Active;
        }

        #endregion

        #region VendorOrderPlaced -> Apply

        public IEnumerable<DomainEvent> Handle(PlaceVendorOrder c)
        {
            yield return new VendorOrderPlaced()
            {
                ID = Guid.NewGuid(),
                AggregateID = c.AggregateID,
                CreatedBy = c.CreatedBy,
                Created = DateTime.UtcNow,
                TiedToLocationFriendlyID = c.TiedToLocationFriendlyID,
            };
        }

        /// <summary>
        /// Placing also overwrites the tied location with the command's value.
        /// </summary>
        public void Apply(VendorOrderPlaced e)
        {
            this.IsVendorOrderPlaced = true;
            this.DateUpdated = e.Created;
            this.Status = OrderStatus.Placed;
            this.TiedToLocationFriendlyID = e.TiedToLocationFriendlyID;
        }

        #endregion

        #region VendorOrderItemQuantitiesAdjusted -> Apply

        /// <summary>
        /// The event gets its own list built from the command's collection; the items inside it are
        /// the same objects.
        /// </summary>
        public IEnumerable<DomainEvent> Handle(AdjustVendorOrderItemQuantities c)
        {
            yield return new VendorOrderItemQuantitiesAdjusted()
            {
                ID = Guid.NewGuid(),
                AggregateID = c.AggregateID,
                CreatedBy = c.CreatedBy,
                Created = DateTime.UtcNow,
                Items = [.. c.ItemsWithQuantities]
            };
        }

        /// <summary>
        /// Turns each target quantity into a difference from the unadjusted merged quantity and
        /// stores it, replacing any earlier adjustment for that key. Example: a merged 8 kg with a
        /// target of 12 stores +4, and a target of 6 stores -2. Targets whose key matches no
        /// current item are ignored.
        /// </summary>
        public void Apply(VendorOrderItemQuantitiesAdjusted e)
        {
            foreach (VendorOrderItem item in this.GetItems(shouldFactorInQuantityAdjustments: false))  // Don't factor in the quantity adjustments; we want the original VOI quantity...
            {
                VendorOrderItem? toVOI = e.Items.Find(x => x.Key == item.Key);
                if (toVOI != null)
                {
                    decimal quantityAdjustment = toVOI.Quantity - item.Quantity;  // Let's say the toVOI contains a larger quantity.
                    this.ItemAccountingSource.QuantityAdjustmentsByItemKey[item.Key] = quantityAdjustment;
                }
            }
        }

        #endregion

        #region VendorOrderItemQuantityadjusted -> Apply

        public IEnumerable<DomainEvent> Handle(AdjustVendorOrderItemQuantity c)
        {
            yield return new VendorOrderItemQuantityAdjusted()
            {
                ID = Guid.NewGuid(),
                AggregateID = c.AggregateID,
                CreatedBy = c.CreatedBy,
                Created = DateTime.UtcNow,
                Item = c.VendorOrderItem,
            };
        }

        /// <summary>
        /// Works like the multi-item version for one item: the merged list holds each key once, so
        /// the loop stops at the first match, and an unmatched key stores nothing.
        /// </summary>
        public void Apply(VendorOrderItemQuantityAdjusted e)
        {
            foreach (VendorOrderItem item in this.GetItems(shouldFactorInQuantityAdjustments: false))  // Don't factor in the quantity adjustments; we want the original VOI quantity...
            {
                if (e.Item.Key == item.Key)
                {
                    decimal quantityAdjustment = e.Item.Quantity - item.Quantity;
                    this.ItemAccountingSource.QuantityAdjustmentsByItemKey[item.Key] = quantityAdjustment;
                    return;
                }
            }
        }

        #endregion

    }
}
