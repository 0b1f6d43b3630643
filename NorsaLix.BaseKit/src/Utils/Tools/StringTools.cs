using System.Linq;

namespace NorsaLix.BaseKit.Utils.Tools
{
    public static class StringTools
    {
        /// <summary>
        /// Keeps letters (umlauts included) and digits only, e.g. "Truck-12 (A)" gives "Truck12A".
        /// Null gives an empty string.
        /// </summary>
        public static string RemoveSpecialCharacters(string value)
        {
            return value == null ? string.Empty : new string(value.Where(char.IsLetterOrDigit).ToArray());
        }
    }
}
