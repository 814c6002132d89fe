/*
 * A stored group record whose friendly ID is its GroupName, keyed by an explicitly assigned Guid
 * rather than one the database generates.
 */
using System.ComponentModel.DataAnnotations;
using B3.Data.Core.DapperContrib;
using B3.Data.Core;
using Inventory.Core;

namespace Inventory.Core.Model
{
    public class Group:PersistableEntity
    {
        [Required]
        [ExplicitKey]
        public override Guid _id { get; set; }

        protected override Func<string> FriendlyIDFunc => () => GroupName;

        /// <summary>
        /// This is nullable, so the friendly ID can be null.
        /// </summary>
        public string? GroupName { get; set; }
        public int? SortOrder { get; set; }
        public bool? IsArchived { get; set; }
        public DateTime? DateCreated { get; set; }
        public DateTime? DateUpdated { get; set; }
    }
}
