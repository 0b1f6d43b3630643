/*
 * Wraps a backend data-source tag string. Each static getter returns a new instance, holding
 * "client-data" or "candy-data", so compare these by Value rather than by reference.
 */
namespace NorsaLix.BaseKit.Elements
{
    public class GridBackendDataType
    {
        private GridBackendDataType(string value) {
            Value = value;
        }

        public string Value { get; set; }

        public static GridBackendDataType Client {
            get { return new GridBackendDataType("client-data"); }
        }

        public static GridBackendDataType Candy {
            get { return new GridBackendDataType("candy-data"); }
        }

    }
}
