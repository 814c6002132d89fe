/*
 * Command carrying a tenant's final item counts for one location. It is the domain form of the
 * location and items in SubmitFinalCountsRequest.
 */
using B3.CQRS.Core.Base;
using Inventory.Core.Model;
using System.Collections.Generic;

namespace Inventory.Core.Domain.InventoryItem.Commands
{
    public class SubmitFinalCountsForLocation : DomainCommand
    {
        public string TenantCode { get; set; }

        public string LocationFriendlyID { get; set; }

        public ICollection<CountItemModel> CountItemModels { get; set; }
    }
}
