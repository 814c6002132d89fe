using B3.Tenancy.Core.Model;

namespace Inventory.Core.Provisioning;

/// <summary>
/// Core-side abstraction for applying the InventoryManagement schema to a tenant.
/// </summary>
public interface IInventorySchemaProvisioner
{
    /// <summary>
    /// Applies the schema for one tenant request.
    /// </summary>
    Task ApplySchema(ApplyTenantSchema request);
}
