namespace Inventory.Core.SystemFunctions
{
    public class DateTimeHelper : IDateTimeHelper
    {
        /// <summary>
        /// The offset follows the browser convention, minutes with the sign flipped; for example
        /// 300 gives UTC minus five hours.
        /// </summary>
        public DateTime GetCurrentLocalDateTime(int timezoneOffset)
        {
            // Timezone offset from GetTimezoneOffset() is in minutes
            // Negative because GetTimezoneOffset returns opposite sign
            return DateTime.UtcNow.AddMinutes(-timezoneOffset);
        }
    }
}
