/*
 * Builds vendor order report data by order date and vendor name, or by order ID for vendor
 * notification, and lists record items.
 */
using NodaTime;

namespace Inventory.Core.Domain.VendorOrder.ReadModel.QueryHandlers;

public interface IVendorOrderReportQuery
{
    Task<VendorOrderReportData> GetVendorOrderReportData(LocalDate selectedOrderDate, string tenantCode, string vendorName);
    Task<VendorOrderReportData> GetVendorOrderReportDataForVendorNotification(string tenantCode, Guid vendorOrderID);
    Task<VendorOrderRecordItem[]> GetAllVendorOrderRecordItems(LocalDate selectedOrderDate, string tenantCode);
    /// <summary>
    /// Gives the latest vendor order date, as a LocalDate like the other calls take.
    /// </summary>
    Task<LocalDate> GetMostRecentVendorOrderDate(string tenantCode);
}
