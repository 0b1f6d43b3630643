/*
 * Named time ranges, plus Now, for date-time conversion.
 */
namespace NorsaLix.BaseKit.Utils.Converters
{
    public enum DateTimeCode
    {
        LastHour,
        Today,
        Yesterday,
        ThisWeek,
        ThisMonth,
        ThisYear,
        Now
    }
}
