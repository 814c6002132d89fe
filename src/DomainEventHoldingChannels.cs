using B3.CQRS.Core.Base;
using System.Threading.Channels;

namespace Inventory.Core
{
    /// <summary>
    /// Holds one domain-event channel per key; nothing here creates or fills the dictionary.
    /// </summary>
    internal class DomainEventHoldingChannels
    {
        internal IDictionary<Guid, Channel<DomainEvent>> Channels { get; set; }

        
    }

    //Summary: asynchronously mediate getting repositories with access to the correct database per tenant.
    public class EntityRepositoryCache<TEntity, TEntityIdentifier> : B3.Data.Core.Repositories.IEntityRepositoryCache<TEntity, TEntityIdentifier>
        where TEntity : B3.Data.Core.PersistableEntity
    {
        //catalog for cached tenant metadata, including data store connection info
        private readonly B3.Common.Tenancy.ITenantCatalog _tenantCatalog;
        //error logging
        private readonly B3.Common.Logging.IErrorLogger _errorLogger;

        /// <summary>
        /// Both dependencies are stored as given; no null checks are made here.
        /// </summary>
        public EntityRepositoryCache(B3.Common.Tenancy.ITenantCatalog tenantCatalog, B3.Common.Logging.IErrorLogger errorLogger)
        {
            _tenantCatalog = tenantCatalog;
            _errorLogger = errorLogger;
        }

        /// <summary>
        /// Deploy an entity repository instance, preconfigured with the appropriate connection string
        /// </summary>
        /// <param name="tenantCode">which tenant</param>
        /// <param name="tag">entry point tag; Inventory.WebAdmin.Wasm.Core</param>
        /// <returns></returns>
        public async Task<B3.Data.Core.Repositories.IEntityRepository<TEntity, TEntityIdentifier>> GetRepositoryForTenant(
            string tenantCode, string? tag = null)
        {
            // Every call asks the tenant catalog for the connection string, so a tenant's data
            // store change takes effect on the next request.
            var connectionString = (await _tenantCatalog.GetDataStoreConfiguration(tenantCode, tag)).ConnectionString;
            // A new MySQL repository is built on each call rather than cached per tenant, so
            // callers must not depend on shared state between calls.
            return new B3.Data.MySQL.Repositories.MySQLRepository<TEntity, TEntityIdentifier>(
                connectionString, _errorLogger, true);
        }
    }
}
