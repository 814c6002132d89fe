using System;
using System.Collections.Generic;

namespace Inventory.Core.Contracts.Dynamics365
{
    /// <summary>
    /// Message packet sent from InvenTrack to D365 Service Bus queue
    /// Contains batched inventory adjustment lines for multiple locations
    /// </summary>
    public class InventoryAdjustmentMessage
    {
        /// <summary>
        /// Tenant code for tenant isolation
        /// </summary>
        public string TenantID { get; set; }

        /// <summary>
        /// D365 organization identifier (orgid in DataverseConnection)
        /// </summary>
        public string OrganizationID { get; set; }

        /// <summary>
        /// Correlation ID for request tracing across systems
        /// </summary>
        public Guid CorrelationID { get; set; }

        /// <summary>
        /// Unique batch identifier for tracking this message packet
        /// </summary>
        public Guid BatchID { get; set; }

        /// <summary>
        /// Message type identifier for routing (InventoryAdjustment)
        /// </summary>
        public string MessageType { get; set; } = "InventoryAdjustment";

        /// <summary>
        /// Timestamp when the message was created
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Collection of inventory adjustment lines to create in D365
        /// </summary>
        public List<InventoryAdjustmentLine> Adjustments { get; set; } = new List<InventoryAdjustmentLine>();
    }

    /// <summary>
    /// Individual inventory adjustment line for D365
    /// </summary>
    public class InventoryAdjustmentLine
    {
        /// <summary>
        /// D365 Product GUID (priority 1 matching)
        /// </summary>
        public Guid? ProductID { get; set; }

        /// <summary>
        /// D365 Product Number (fallback matching)
        /// </summary>
        public string ProductNumber { get; set; }

        /// <summary>
        /// D365 Warehouse GUID (priority 1 matching)
        /// </summary>
        public Guid? LocationID { get; set; }

        /// <summary>
        /// D365 Warehouse Name (fallback matching)
        /// </summary>
        public string LocationName { get; set; }

        /// <summary>
        /// Quantity counted/submitted by counter
        /// </summary>
        public decimal CountedQuantity { get; set; }

        /// <summary>
        /// Previous quantity from D365 system
        /// </summary>
        public decimal? PreviousQuantity { get; set; }

        /// <summary>
        /// Adjustment quantity (Counted - Previous)
        /// </summary>
        public decimal? AdjustmentQuantity { get; set; }

        /// <summary>
        /// User who performed the count
        /// </summary>
        public string CountedBy { get; set; }

        /// <summary>
        /// Timestamp when count was performed
        /// </summary>
        public DateTime CountedOn { get; set; }

        /// <summary>
        /// Unit of measure for quantity (e.g., "cases", "ea", "units")
        /// </summary>
        public string UnitOfMeasure { get; set; }
    }
}
