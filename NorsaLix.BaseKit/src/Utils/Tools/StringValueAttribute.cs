using System;
using System.Reflection;

namespace NorsaLix.BaseKit.Utils.Tools
{
    /// <summary>
    /// Attaches a string to an enum member, e.g. the semantic tag text the server sends for a
    /// member of Tags.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public string Value { get; }

        public StringValueAttribute(string value)
        {
            Value = value;
        }

        /// <summary>
        /// The attached string, or the member name when the member has none.
        /// </summary>
        public static string Of(Enum value)
        {
            var field = value.GetType().GetRuntimeField(value.ToString());
            return field?.GetCustomAttribute<StringValueAttribute>()?.Value ?? value.ToString();
        }
    }
}
