/*
 * IsNotNull creates a new instance on every read, so compare Value, not references.
 */
namespace NorsaLix.BaseKit.Services.Impl.Requests.Reporting
{
    public class FilterType
    {
        private FilterType(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        public static FilterType IsNotNull => new FilterType("is_not_null");
    }
}
