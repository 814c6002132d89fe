/*
 * Supplies the current local date and time for an integer timezone offset.
 */
namespace Inventory.Core.SystemFunctions;

public interface IDateTimeHelper
{
    DateTime GetCurrentLocalDateTime(int timezoneOffset);
}
