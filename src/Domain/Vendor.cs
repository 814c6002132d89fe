/*
 * Vendor entity whose friendly ID comes from VendorName and whose value equality combines Code,
 * Email, _id and FriendlyID, with the == and != operators routed through the same check.
 */
using B3.Data.Core;
using System;

namespace Inventory.Core.Domain
{
    public class Vendor : PersistableEntity, IEquatable<Vendor>
    {
        /// <summary>
        /// Supplies VendorName to the base entity as the source of this vendor's friendly ID.
        /// </summary>
        protected override Func<string> FriendlyIDFunc => () => VendorName;

        public string VendorName { get; set; }

        public string Code { get; set; }

        public string Email { get; set; }

        public string Mobile { get; set; }

        public string SendOrdersVia { get; set; }

        public bool ShouldAggregateOrdersForAllVendors { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime DateUpdated { get; set; }

        public bool IsArchived { get; set; }

        public bool Equals(Vendor other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Code == other.Code
                && Email == other.Email
                && _id == other._id
                && FriendlyID == other.FriendlyID;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact runtime type match, so a Vendor never equals an instance of a
            // derived type here, even when the fields match.
            if (obj.GetType() != GetType()) return false;
            return Equals((Vendor)obj);
        }

        /// <summary>
        /// Hashes only _id; vendors that are Equal share an _id, so they also share a hash code.
        /// </summary>
        public override int GetHashCode() => _id.GetHashCode();

        public static bool operator ==(Vendor left, Vendor right) =>
            left is null ? right is null : left.Equals(right);

        public static bool operator !=(Vendor left, Vendor right) => !(left == right);
    }
}
