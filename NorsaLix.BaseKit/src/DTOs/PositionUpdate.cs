/*
 * Dictionary of named string values in which each overload formats its input as text before adding
 * it.
 */
using System;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.DTOs
{
    public class PositionUpdate : Dictionary<string, string>
    {
        #region Public Methods

        public void AddValue(string name, double value)
        {
            // The invariant culture keeps a dot as the decimal separator, so 1234.5 becomes
            // "1234.5" on any device locale. Like every overload, Add throws ArgumentException on
            // a name already present.
            Add(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void AddValue(string name, string value)
        {
            Add(name, value);
        }

        public void AddValue(string name, DateTime dateTime)
        {
            // The value is converted to UTC first; a DateTime of unspecified kind is treated as
            // local time.
            string value = dateTime.ToUniversalTime().ToString(DefaultSettings.DateTimeFormat);
            Add(name, value);
        }

        #endregion
    }
}
