/*
 * Value types a time-series entry can carry: text, decimal or timestamp.
 */
namespace NorsaLix.BaseKit.DTOs
{
    public enum TimeSeriesDataType
    {
        TEXT,
        DECIMAL,
        TIMESTAMP
    }
}
