/*
 * Queries a tenant's vendor order records: not yet placed, all historical, historical for a
 * NodaTime date, or single records.
 */
using NodaTime;

namespace Inventory.Core.Domain.VendorOrder.ReadModel.QueryHandlers;

public interface IVendorOrderRecordQueryHandler
{
    Task<IEnumerable<VendorOrderRecord>> GetNotPlaced(string tenantCode);
    Task<IEnumerable<VendorOrderRecord>> GetHistorical(string tenantCode);
    Task<IEnumerable<VendorOrderRecord>> GetHistoricalForDate(LocalDate forDate, string tenantCode);
    /// <summary>
    /// Returns one record: the last historical one for that date and vendor name.
    /// </summary>
    Task<VendorOrderRecord> GetLastHistoricalForDateAndVendor(LocalDate forDate, string tenantCode, string vendorName);
    Task<VendorOrderRecord> GetByVendorOrderID(string tenantCode, Guid vendorOrderID);
}
