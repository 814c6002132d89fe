// Stand-in for the maker's framework (B3.Data.Core.*): the entity, attribute and repository types
// that Inventory.Core builds on, written from how it calls them. Not the maker's code.
namespace B3.Data.Core
{
    /// <summary>A read-model row: its key, and a friendly ID worked out by the entity.</summary>
    public abstract class PersistableEntity
    {
        public virtual Guid _id { get; set; }

        protected abstract Func<string> FriendlyIDFunc { get; }

        public string FriendlyID => FriendlyIDFunc();
    }
}

namespace B3.Data.Core.DapperContrib
{
    /// <summary>The key is set by the code, not made by the database.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ExplicitKeyAttribute : Attribute
    {
    }

    /// <summary>The column that holds the property.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnMapAttribute(string columnName) : Attribute
    {
        public string ColumnName { get; } = columnName;
    }
}

namespace B3.Data.Core.Dictionaries
{
    /// <summary>Reads raw row data, where a missing key or a null value gives null or the default.</summary>
    public static class DictionaryExtensions
    {
        public static Guid? GetSafeGuidValue(this Dictionary<string, object> data, string key) =>
            data.TryGetValue(key, out var value) && value is not null
                ? value is Guid guid ? guid : Guid.Parse(value.ToString()!)
                : null;

        public static string GetSafeStringValue(this Dictionary<string, object> data, string key) =>
            data.TryGetValue(key, out var value) ? value?.ToString() : null;

        public static TEnum GetSafeEnumValue<TEnum>(this Dictionary<string, object> data, string key) where TEnum : struct, Enum =>
            !data.TryGetValue(key, out var value) || value is null
                ? default
                : value is string text ? Enum.Parse<TEnum>(text, true) : (TEnum)Enum.ToObject(typeof(TEnum), value);
    }
}

namespace B3.Data.Core.Repositories
{
    public interface IEntityRepository<TEntity, TEntityIdentifier> where TEntity : PersistableEntity
    {
        Task<TEntity> GetByID(TEntityIdentifier id);
        Task<IEnumerable<TEntity>> GetAll();
        /// <summary>The rows whose column equals the value; a null value matches NULL.</summary>
        Task<IEnumerable<TEntity>> GetBy(string column, object value, bool flag = true);
        /// <summary>The rows that meet the conditions, joined by op ("OR" or "AND").</summary>
        Task<IEnumerable<TEntity>> GetBy(Tuple<string, object>[] conditions, string op);
        /// <summary>The rows whose date column lies in the range, both ends included.</summary>
        Task<IEnumerable<TEntity>> GetBy(DateTime from, DateTime to, string dateColumn);
        Task<IEnumerable<TEntity>> GetBy(Tuple<string, object>[] conditions, DateTime from, DateTime to, string dateColumn, string op);
        /// <summary>The first row with that friendly ID, or null.</summary>
        Task<TEntity> GetByFriendlyID(string friendlyID, bool flag = true);
        Task Create(TEntity entity);
        Task Update(TEntity entity);
        Task Upsert(TEntity entity);
        Task Delete(TEntityIdentifier id);
        Task DeleteBy(string column, object value);
    }

    public interface IEntityRepositoryCache<TEntity, TEntityIdentifier> where TEntity : PersistableEntity
    {
        Task<IEntityRepository<TEntity, TEntityIdentifier>> GetRepositoryForTenant(string tenantCode, string? tag = null);
    }
}
