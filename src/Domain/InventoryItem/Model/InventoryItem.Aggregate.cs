/*
 * InventoryItem is an event-sourced inventory item. Each Handle method turns a command into one or
 * more events without changing any field, and each Apply method validates an event and writes it
 * into the item's state. Handlers are C# iterators, so nothing runs, and no exception is thrown,
 * until the returned sequence is enumerated. Handle(BulkLoadItem) and Handle(CountItem) read
 * current fields, so their output depends on the events already applied. The count handler also
 * yields two events whose order matters for QuantityOnOrder.
 */
using Inventory.Core.Domain.InventoryItem.Commands;
using Inventory.Core.Domain.InventoryItem.Events;
using System.ComponentModel.DataAnnotations;
using B3.CQRS.Core.Base;
using B3.CQRS.Core.CQRS;

namespace Inventory.Core.Domain.InventoryItem.Model
{
    public class InventoryItem :
        Aggregate,
        IHandleCommand<AddItem>,
        IHandleCommand<BulkLoadItem>,
        IHandleCommand<CountItem>,
        IHandleCommand<ChangePreferredVendor>,
        IHandleCommand<ChangeItemQuantityConfiguration>,
        IHandleCommand<AssignToGroup>,
        IHandleCommand<ChangeItemUnit>,
        IHandleCommand<ChangeItemCost>,
        IHandleCommand<SortItem>,
        IHandleCommand<UpdateItemBasicInfo>,
        IHandleCommand<ChangeItemSKU>,
        IHandleCommand<ArchiveItem>,
        IHandleCommand<DeleteItem>,
        IHandleCommand<RemoveItemQuantity>,
        IHandleCommand<AddItemQuantity>,
        IApplyEvent<ItemAdded>,
        IApplyEvent<ItemCounted>,
        IApplyEvent<PreferredVendorChanged>,
        IApplyEvent<ItemQuantityConfigurationChanged>,
        IApplyEvent<ItemAssignedToGroup>,
        IApplyEvent<ItemUnitChanged>,
        IApplyEvent<ItemSorted>,
        IApplyEvent<ItemCostChanged>,
        IApplyEvent<ItemBasicInfoUpdated>,
        IApplyEvent<ItemSKUChanged>,
        IApplyEvent<ItemArchived>,
        IApplyEvent<ItemDeleted>,
        IApplyEvent<ItemQuantityRemoved>,
        IApplyEvent<ItemQuantityAdded>,
        IApplyEvent<ItemCountWasBelowReorderPoint>
    {
        /// <summary>
        /// Builds the key "location:name,unit", or "location:name" when unit is null or empty. For
        /// example, ("A1", "Flour", "kg") gives "A1:Flour,kg".
        /// </summary>
        public static string GetFriendlyID(string locationFriendlyID, string itemName, string unit)
        => string.IsNullOrEmpty(unit) ? $"{locationFriendlyID}:{itemName}" : $"{locationFriendlyID}:{itemName},{unit}";
        /// <summary>
        /// Derived on each read from the current fields, so it changes after ItemBasicInfoUpdated
        /// or ItemUnitChanged.
        /// </summary>
        public string FriendlyID => GetFriendlyID(LocationFriendlyID, Name, Unit);
        public string Name { get; set; } = null!;
        public string Unit { get; set; } = null!;
        public string SKU { get; set; } = null!;
        /// <summary>
        /// Set absolutely by a count, then adjusted by added and removed quantities.
        /// </summary>
        public decimal QuantityOnHand { get; set; }
        public decimal LastCountedQuantity { get; set; }
        public Guid LastCountingSessionID { get; set; }
        public decimal ParQuantity { get; set; }
        public decimal ReorderPointQuantity { get; set; }
        /// <summary>
        /// Set to par minus count by ItemCountWasBelowReorderPoint and reset to zero by every
        /// ItemCounted.
        /// </summary>
        public decimal QuantityOnOrder { get; set; }
        public string LocationFriendlyID { get; set; } = null!;
        public string DefaultVendorCode { get; set; } = null!;
        public string GroupName { get; set; } = null!;
        public int SortNumber { get; set; }
        public decimal Cost { get; set; }
        public bool IsArchived { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Throws a plain Exception on an empty Name or LocationFriendlyID. forTenantCode only
        /// appears in the message.
        /// </summary>
        public void Validate(string forTenantCode = "UNKNOWN")
        {
            if (string.IsNullOrEmpty(Name))
                throw new Exception($"Inventory Item '{AggregateID}' was invalid for tenant '{forTenantCode}'. Name was empty.");
            if (string.IsNullOrEmpty(LocationFriendlyID))
                throw new Exception($"Inventory Item '{Name}' was invalid for tenant '{forTenantCode}'. {nameof(LocationFriendlyID)} was empty.");
        }
        /// <summary>
        /// Trims Name, SKU, Unit, PreferredVendor and GroupName, but passes LocationFriendlyID
        /// through untrimmed. A null value stays null, because the ! operator only silences the
        /// compiler.
        /// </summary>
        public IEnumerable<DomainEvent> Handle(AddItem c)
        {
            yield return new ItemAdded
            {
                ID = Guid.NewGuid(),
                AggregateID = c.AggregateID,
                Name = c.Name?.Trim()!,
                SKU = c.SKU?.Trim()!,
                LocationFriendlyID = c.LocationFriendlyID!,
                Unit = c.Unit?.Trim()!,
                ParQuantity = c.ParQuantity,
                ReorderPointQuantity = c.ReorderPointQuantity,
                PreferredVendor = c.PreferredVendor?.Trim()!,
                GroupName = c.GroupName?.Trim()!,
                Cost = c.Cost,
                SortNumber = c.SortNumber,
                Created = DateTime.UtcNow,
                CreatedBy = c.CreatedBy!
            };
        }
        /// <summary>
        /// Validation happens here rather than in the handler, so an invalid AddItem still yields
        /// an event, which then throws when applied.
        /// </summary>
        public void Apply(ItemAdded e)
        {
            if (string.IsNullOrEmpty(e.Name)) throw new ArgumentNullException(nameof(e.Name));
            if (string.IsNullOrEmpty(e.LocationFriendlyID)) throw new ArgumentNullException(nameof(e.LocationFriendlyID));
            if (e.ParQuantity < 0) throw new ArgumentException("ParQuantity cannot be negative", nameof(e.ParQuantity));
            if (e.ReorderPointQuantity < 0) throw new ArgumentException("ReorderPointQuantity cannot be negative", nameof(e.ReorderPointQuantity));

            AggregateID = e.AggregateID;
            Name = e.Name;
            SKU = e.SKU;
            ParQuantity = e.ParQuantity;
            ReorderPointQuantity = e.ReorderPointQuantity;
            LocationFriendlyID = e.LocationFriendlyID;
            DefaultVendorCode = e.PreferredVendor!;
            GroupName = e.GroupName!;
            Unit = e.Unit;
            Cost = e.Cost;
            SortNumber = e.SortNumber;
        }

        public IEnumerable<DomainEvent> Handle(BulkLoadItem c)
        {
            // An empty Name means no ItemAdded has been applied yet, so the bulk row creates the
            // item. Otherwise the row is diffed field group by field group.
            if (string.IsNullOrEmpty(Name))
            {
                yield return new ItemAdded
                {
                    ID = Guid.NewGuid(),
                    AggregateID = c.AggregateID,
                    Created = DateTime.UtcNow,
                    CreatedBy = c.CreatedBy!,
                    Name = c.Name?.Trim()!,
                    SKU = c.SKU?.Trim()!,
                    LocationFriendlyID = c.LocationFriendlyID!,
                    Unit = c.Unit?.Trim()!,
                    ParQuantity = c.ParQuantity,
                    ReorderPointQuantity = c.ReorderPointQuantity,
                    PreferredVendor = c.PreferredVendor?.Trim()!,
                    GroupName = c.GroupName?.Trim()!,
                    Cost = c.Cost,
                    SortNumber = c.SortNumber
                };
            }
            else
            {
                // Any difference among these four fields emits one ItemBasicInfoUpdated carrying
                // all four command values.
                if (c.Name != Name || c.SKU != SKU || c.LocationFriendlyID != LocationFriendlyID || c.Unit != Unit)
                {
                    yield return new ItemBasicInfoUpdated
                    {
                        ID = Guid.NewGuid(),
                        AggregateID = c.AggregateID,
                        Created = DateTime.UtcNow,
                        CreatedBy = c.CreatedBy!,
                        Name = c.Name!,
                        SKU = c.SKU!,
                        LocationFriendlyID = c.LocationFriendlyID!,
                        Unit = c.Unit!
                    };
                }
                // The following checks each yield at most one event, in a fixed order: quantities,
                // vendor, group, cost, sort number. An unchanged row yields nothing.
                if (c.ParQuantity != ParQuantity || c.ReorderPointQuantity != ReorderPointQuantity)
                {
                    yield return new ItemQuantityConfigurationChanged
                    {
                        ID = Guid.NewGuid(),
                        AggregateID = c.AggregateID,
                        Created = DateTime.UtcNow,
                        CreatedBy = c.CreatedBy!,
                        ParQuantity = c.ParQuantity,
                        ReorderPointQuantity = c.ReorderPointQuantity
                    };
                }
                // A null PreferredVendor differs from a stored non-null vendor, so it emits a
                // change to null.
                if (c.PreferredVendor != DefaultVendorCode)
                {
                    yield return new PreferredVendorChanged
                    {
                        ID = Guid.NewGuid(),
                        AggregateID = c.AggregateID,
                        Created = DateTime.UtcNow,
                        CreatedBy = c.CreatedBy!,
                        Vendor = c.PreferredVendor!
                    };
                }
                if (c.GroupName != GroupName)
                {
                    yield return new ItemAssignedToGroup
                    {
                        ID = Guid.NewGuid(),
                        AggregateID = c.AggregateID,
                        Created = DateTime.UtcNow,
                        CreatedBy = c.CreatedBy!,
                        GroupName = c.GroupName!
                    };
                }
                if (c.Cost != Cost)
                {
                    yield return new ItemCostChanged
                    {
                        ID = Guid.NewGuid(),
                        AggregateID = c.AggregateID,
                        Created = DateTime.UtcNow,
                        CreatedBy = c.CreatedBy!,
                        Cost = c.Cost
                    };
                }
                if (c.SortNumber != SortNumber)
                {
                    yield return new ItemSorted
                    {
                        ID = Guid.NewGuid(),
                        AggregateID = c.AggregateID,
                        Created = DateTime.UtcNow,
                        CreatedBy = c.CreatedBy!,
                        SortNumber = c.SortNumber
                    };
                }
            }
        }

        /// <summary>
        /// No checks here. Applying the event throws if Name or LocationFriendlyID is null or
        /// empty.
        /// </summary>
        public IEnumerable<DomainEvent> Handle(UpdateItemBasicInfo c)
        {
            yield return new ItemBasicInfoUpdated
            {
                 ID = Guid.NewGuid(),
                 AggregateID = c.AggregateID,
                 Name = c.Name!,
                 SKU = c.SKU!,
                 LocationFriendlyID = c.LocationFriendlyID!,
                 Unit = c.Unit!,
                 Created = DateTime.UtcNow,
                 CreatedBy = c.CreatedBy!
            };
        }
        /// <summary>
        /// AggregateID is reassigned from the event, as in Apply(ItemAdded).
        /// </summary>
        public void Apply(ItemBasicInfoUpdated e)
        {
            if (string.IsNullOrEmpty(e.Name)) throw new ArgumentNullException(nameof(e.Name));
            if (string.IsNullOrEmpty(e.LocationFriendlyID)) throw new ArgumentNullException(nameof(e.LocationFriendlyID));

            AggregateID = e.AggregateID;
            Name = e.Name;
            SKU = e.SKU;
            LocationFriendlyID = e.LocationFriendlyID;
            Unit = e.Unit;
        }

        public IEnumerable<DomainEvent> Handle(CountItem c)
        {
            // Because this is an iterator, the exception surfaces when the events are enumerated,
            // not when Handle is called.
            if (c.CountingSessionID == Guid.Empty)
                throw new ArgumentException("CountingSession cannot be empty.  Make sure you create a CountingSession correctly before counting items.", nameof(c.CountingSessionID));

            // No Created timestamp is set on this event, unlike the below-reorder-point event that
            // may follow.
            yield return new ItemCounted
            {
                ID = Guid.NewGuid(),
                AggregateID = c.AggregateID,
                CountingSessionID = c.CountingSessionID,
                Qty = c.Qty,
                Unit = c.Unit,
                LocationFriendlyID = c.LocationFriendlyID,
                IsFinalSubmitCount = c.IsFinalSubmitCount,
                IsPartialCount = c.IsPartialCount,
                CreatedBy = c.CreatedBy!
            };
            // Both tests must hold. With par 10 and reorder point 4, a final count of 3 or 4
            // yields this event, with RequiredQuantity 7 or 6, while a count of 5 yields nothing.
            // Requiring Qty < par keeps RequiredQuantity positive, so its Apply check passes. This
            // event comes after ItemCounted, because applying ItemCounted zeroes QuantityOnOrder.
            if (c.IsFinalSubmitCount && c.Qty <= ReorderPointQuantity && c.Qty < ParQuantity)
                yield return new ItemCountWasBelowReorderPoint
                {
                    ID = Guid.NewGuid(),
                    AggregateID = c.AggregateID,
                    RequiredQuantity = ParQuantity - c.Qty,
                    Unit = c.Unit!,
                    LocationFriendlyID = c.LocationFriendlyID!,
                    VendorForItem = DefaultVendorCode,
                    Created = DateTime.UtcNow,
                    CreatedBy = c.CreatedBy!,
                    IsArchived = false
                };
        }
        /// <summary>
        /// A count is an absolute stocktake: it replaces QuantityOnHand rather than adjusting it,
        /// and clears any quantity on order.
        /// </summary>
        public void Apply(ItemCounted e)
        {
            if (e.Qty < 0) throw new ArgumentException("Quantity cannot be negative", nameof(e.Qty));
            if (string.IsNullOrEmpty(e.LocationFriendlyID)) throw new ArgumentNullException(nameof(e.LocationFriendlyID));

            QuantityOnHand = e.Qty;
            LastCountedQuantity = e.Qty;
            LastCountingSessionID = e.CountingSessionID;
            QuantityOnOrder = 0;
        }
        public void Apply(ItemCountWasBelowReorderPoint e)
        {
            // Cannot fail for events from Handle(CountItem), since that handler only emits when
            // Qty < ParQuantity.
            if (e.RequiredQuantity < 0) throw new ArgumentException("RequiredQuantity cannot be negative", nameof(e.RequiredQuantity));
            if (string.IsNullOrEmpty(e.LocationFriendlyID)) throw new ArgumentNullException(nameof(e.LocationFriendlyID));

            QuantityOnOrder = e.RequiredQuantity;
        }

        /// <summary>
        /// The vendor is trimmed, and a null vendor passes through as null. Apply stores it as
        /// DefaultVendorCode without checks.
        /// </summary>
        public IEnumerable<DomainEvent> Handle(ChangePreferredVendor c)
        {
            yield return new PreferredVendorChanged
            {
                ID = Guid.NewGuid(),
                AggregateID = c.AggregateID,
                Vendor = c.Vendor?.Trim()!,
                CreatedBy = c.CreatedBy!
            };
        }
        public void Apply(PreferredVendorChanged e)
        {
            DefaultVendorCode = e.Vendor!;
        }

        public IEnumerable<DomainEvent> Handle(ChangeItemQuantityConfiguration c)
        {
            yield return new ItemQuantityConfigurationChanged
            {
                ID = Guid.NewGuid(),
                AggregateID = c.AggregateID,
                ParQuantity = c.ParQuantity,
                ReorderPointQuantity = c.ReorderPointQuantity,
                Created = DateTime.UtcNow,
                CreatedBy = c.CreatedBy!
            };
        }
        /// <summary>
        /// Each value is only required to be non-negative. A negative value throws and leaves both
        /// fields unchanged.
        /// </summary>
        public void Apply(ItemQuantityConfigurationChanged e)
        {
            if (e.ParQuantity < 0) throw new ArgumentException("ParQuantity cannot be negative", nameof(e.ParQuantity));
            if (e.ReorderPointQuantity < 0) throw new ArgumentException("ReorderPointQuantity cannot be negative", nameof(e.ReorderPointQuantity));

            ParQuantity = e.ParQuantity;
            ReorderPointQuantity = e.ReorderPointQuantity;
        }

        public IEnumerable<DomainEvent> Handle(AssignToGroup c)
        {
            yield return new ItemAssignedToGroup
            {
                ID = Guid.NewGuid(),
                AggregateID = c.AggregateID,
                GroupName = c.GroupName?.Trim()!,
                CreatedBy = c.CreatedBy!
            };
        }
        public void Apply(ItemAssignedToGroup e)
        {
            GroupName = e.GroupName!;
        }

        public IEnumerable<DomainEvent> Handle(ChangeItemUnit c)
        {
            yield return new ItemUnitChanged
            {
                ID = Guid.NewGuid(),
                AggregateID = c.AggregateID,
                Unit = c.Unit?.Trim()!,
                CreatedBy = c.CreatedBy!
            };
        }
        public void Apply(ItemUnitChanged e)
        {
            Unit = e.Unit;
        }

        public IEnumerable<DomainEvent> Handle(ChangeItemCost c)
        {
            yield return new ItemCostChanged
            {
                ID = Guid.NewGuid(),
                AggregateID = c.AggregateID,
                Cost = c.Cost,
                CreatedBy = c.CreatedBy!
            };
        }
        public void Apply(ItemCostChanged e)
        {
            // Zero cost is allowed. Only negative values are rejected.
            if (e.Cost < 0) throw new ArgumentException("Cost cannot be negative", nameof(e.Cost));

            Cost = e.Cost;
        }

        public IEnumerable<DomainEvent> Handle(SortItem c)
        {
            yield return new ItemSorted
            {
                ID = Guid.NewGuid(),
                AggregateID = c.AggregateID,
                SortNumber = c.SortNumber,
                CreatedBy = c.CreatedBy!
            };
        }
        public void Apply(ItemSorted e)
        {
            SortNumber = e.SortNumber;
        }

        public IEnumerable<DomainEvent> Handle(ChangeItemSKU c)
        {
            yield return new ItemSKUChanged
            {
                ID = Guid.NewGuid(),
                AggregateID = c.AggregateID,
                CreatedBy = c.CreatedBy!,
                SKU = c.SKU?.Trim()!,
            };
        }

         public void Apply(ItemSKUChanged e)
        {
            SKU = e.SKU;
        }

        /// <summary>
        /// Produces the event that marks the item archived.
        /// </summary>
        public IEnumerable<DomainEvent> Handle(ArchiveItem c)
        {
            yield return new ItemArchived
            {
                ID = Guid.NewGuid(),
                AggregateID = c.AggregateID,
                CreatedBy = c.CreatedBy!,
                IsArchived = false
            };
        }

        public void Apply(ItemArchived e)
        {
            // Applying the event always sets IsArchived to true, whatever the event carries.
            IsArchived = true;
        }
        
        public IEnumerable<DomainEvent> Handle(DeleteItem c)
        {
            yield return new ItemDeleted
            {
                ID = Guid.NewGuid(),
                AggregateID = c.AggregateID,
                Created = DateTime.UtcNow,
                CreatedBy = c.CreatedBy!
            };
        }
        /// <summary>
        /// Sets a flag only. The item's other fields are kept.
        /// </summary>
        public void Apply(ItemDeleted e)
        {
            IsDeleted = true;
        }

        public IEnumerable<DomainEvent> Handle(RemoveItemQuantity c)
        {
            yield return new ItemQuantityRemoved
            {
                ID = Guid.NewGuid(),
                AggregateID = c.AggregateID,
                CreatedBy = c.CreatedBy!,
                QtyRemoved = c.QtyRemoved,
                Unit = c.Unit!,
                LocationFriendlyID = c.LocationFriendlyID!,
                QtyChangeReason = c.QtyChangeReason!
            };
        }
        public void Apply(ItemQuantityRemoved e)
        {
            if (e.QtyRemoved < 0) throw new ArgumentException("QtyRemoved cannot be negative", nameof(e.QtyRemoved));
            if (string.IsNullOrEmpty(e.LocationFriendlyID)) throw new ArgumentNullException(nameof(e.LocationFriendlyID));

            // Clamped at zero. For example, 3 on hand minus 5 removed gives 0, not -2. Unit is not
            // compared with the item's Unit.
            QuantityOnHand = Math.Max(0, QuantityOnHand - e.QtyRemoved);
        }
        public IEnumerable<DomainEvent> Handle(AddItemQuantity c)
        {
            yield return new ItemQuantityAdded
            {
                ID = Guid.NewGuid(),
                AggregateID = c.AggregateID,
                CreatedBy = c.CreatedBy!,
                Created = DateTime.UtcNow,
                QtyAdded = c.QtyAdded,
                Unit = c.Unit!,
                LocationFriendlyID = c.LocationFriendlyID!,
                QtyChangeReason = c.QtyChangeReason!
            };
        }
        public void Apply(ItemQuantityAdded e)
        {
            if (e.QtyAdded < 0) throw new ArgumentException("QtyAdded cannot be negative", nameof(e.QtyAdded));
            if (string.IsNullOrEmpty(e.LocationFriendlyID)) throw new ArgumentNullException(nameof(e.LocationFriendlyID));

            // Unlike removal, this has no upper bound, and the event's Unit is not compared with
            // the item's Unit.
            QuantityOnHand += e.QtyAdded;
        }
    }
}
