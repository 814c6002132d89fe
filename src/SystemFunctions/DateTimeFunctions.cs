/*
 * Converts a DateTime to a NodaTime LocalDate, dropping its time of day and Kind.
 */
using NodaTime;

namespace Inventory.Core.SystemFunctions
{
    public static class DateTimeFunctions
    {
        public static LocalDate ToLocalDate(this DateTime sourceDateTime)
        {
            return new(sourceDateTime.Year, sourceDateTime.Month, sourceDateTime.Day);
        }
    }
}
