using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Inventory.Core.Adapters;

namespace Inventory.Core
{
    /// <summary>
    /// Enum specifying the type of stock report to generate
    /// </summary>
    public enum StockReportType
    {
        /// <summary>
        /// Real-time inventory levels at a specific location
        /// </summary>
        Current,

        /// <summary>
        /// Historical inventory levels as of a specific date
        /// </summary>
        Historical
    }
}
