/*
 * Reads vendor order records from a per-tenant repository taken from the cache on every call. Each
 * method first resolves the tenant's repository, then either filters on one stored field through
 * GetBy or loads one record by ID. Some methods narrow that result further in memory.
 */
using Inventory.Core.Domain.VendorOrder.Model;
using B3.Data.Core.Repositories;
using NodaTime;

namespace Inventory.Core.Domain.VendorOrder.ReadModel.QueryHandlers;

public class VendorOrderRecordQueryHandler(IEntityRepositoryCache<VendorOrderRecord, Guid> repositoryCache) : IVendorOrderRecordQueryHandler
{
    public async Task<IEnumerable<VendorOrderRecord>> GetHistorical(string tenantCode)
    {
        var repo = await repositoryCache.GetRepositoryForTenant(tenantCode); 
        return await repo.GetBy(nameof(VendorOrderRecord.IsVendorOrderPlaced), true);
    }

    public async Task<IEnumerable<VendorOrderRecord>> GetHistoricalForDate(LocalDate forDate, string tenantCode)
    {
        var repo = await repositoryCache.GetRepositoryForTenant(tenantCode); 
        var vendorOrders = await repo.GetBy(nameof(VendorOrderRecord.IsVendorOrderPlaced), true);
        // The date filter runs in memory after every placed record for the tenant has been loaded.
        return vendorOrders.Where(x => x.OrderDate == forDate);
    }

    public async Task<VendorOrderRecord> GetLastHistoricalForDateAndVendor(LocalDate forDate, string tenantCode, string vendorName)
    {
        var repo = await repositoryCache.GetRepositoryForTenant(tenantCode); 
        // The store is queried by OrderDate here, and placed status and vendor are checked in
        // memory afterwards.
        var vendorOrders = await repo.GetBy(nameof(VendorOrderRecord.OrderDate), forDate);
        // MaxBy returns the match with the latest DateCreated, or null when nothing matches.
        return vendorOrders.Where(x => x.IsVendorOrderPlaced && x.Vendor == vendorName).MaxBy(x => x.DateCreated);
    }

    public async Task<VendorOrderRecord> GetByVendorOrderID(string tenantCode, Guid vendorOrderID)
    {
        var repo = await repositoryCache.GetRepositoryForTenant(tenantCode); 
        return await repo.GetByID(vendorOrderID);
    }

    public async Task<IEnumerable<VendorOrderRecord>> GetNotPlaced(string tenantCode)
    {
        var repo = await repositoryCache.GetRepositoryForTenant(tenantCode); 
        // Returns the complement of GetHistorical's filter.
        return await repo.GetBy(nameof(VendorOrderRecord.IsVendorOrderPlaced), false);
    }
}
