// Stand-in for the maker's framework (B3.Common.*, B3.Tenancy.Core.Model): the logging, tenancy and
// error types that Inventory.Core calls, written from how it calls them. Not the maker's code.
namespace B3.Common.Logging
{
    /// <summary>Where a log line comes from: the tenant and, optionally, the source.</summary>
    public class LogMetaData
    {
        public string TenantCode { get; set; }
        public string Source { get; set; }

        public static LogMetaData Create(string tenantCode, string source = null) =>
            new LogMetaData { TenantCode = tenantCode, Source = source };

        public override string ToString() => Source is null ? $"[{TenantCode}]" : $"[{TenantCode}/{Source}]";
    }

    /// <summary>The logger that the caller hands in.</summary>
    public interface IErrorLogger
    {
        void AddToErrorLog(Exception ex, string message, LogMetaData metaData);
        void AddToErrorLog(Exception ex, LogMetaData metaData);
        void AddToSystemLog(string message, LogMetaData metaData);
        void AddWarningToErrorLog(string message, LogMetaData metaData);
    }
}

namespace B3.Common.Tenancy
{
    /// <summary>Where a tenant's data is kept.</summary>
    public class DataStoreConfiguration
    {
        public string ConnectionString { get; set; }
    }

    /// <summary>The tenant catalog that the caller hands in.</summary>
    public interface ITenantCatalog
    {
        Task<DataStoreConfiguration> GetDataStoreConfiguration(string tenantCode, string tag);
    }
}

namespace B3.Common.ErrorHandling.Exceptions
{
    /// <summary>An error whose message may be shown to a user, with a hint on what to do.</summary>
    public class SimpleFriendlyException : Exception
    {
        public string Hint { get; }

        public SimpleFriendlyException(string message, string hint) : base(message)
        {
            Hint = hint;
        }
    }
}

namespace B3.Tenancy.Core.Model
{
    /// <summary>The request to apply a schema to a tenant; Inventory.Core reads no member of it.</summary>
    public class ApplyTenantSchema
    {
        public string TenantCode { get; set; }
    }
}
