/*
 * Turns one row of reporting data, given as two dictionaries keyed by column name (one with the
 * values as strings, one with their type names), into a trip or trip point DTO. Each public
 * builder names, for every DTO property, the column that feeds it and passes both to
 * SetPropertyValue. That method converts the string according to the column's type name and writes
 * it to the property by reflection. Columns that are missing, or whose type name is not handled,
 * leave the property at its default value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using NorsaLix.BaseKit.DTOs.Reporting;
using NorsaLix.BaseKit.Elements.Reporting.Renderers;
using NorsaLix.BaseKit.Elements.Reporting.Selectors;

namespace NorsaLix.BaseKit.Reporting.Utils
{
    public class ReportingDTOObjectBuilder
    {
        public ReportingDTOObjectBuilder()
        {

        }

        /// <summary>
        /// Builds a trip selector dto from dictionary.
        /// </summary>
        /// <returns>The trip selector DTO from dictionary.</returns>
        /// <param name="dictionaryWithValues">Dictionary with values.</param>
        /// <param name="dictionaryWithTypes">Dictionary with types.</param>
        public TripSelectorDTO BuildTripsSelectorDTOFromDictionary(TripSelectionColumnNames columnNames, Dictionary<string, string> dictionaryWithValues, Dictionary<string, string> dictionaryWithTypes)
        {
            // Column names come from columnNames, so the same row dictionaries work whatever the
            // source columns are called.
            TripSelectorDTO tripDto = new TripSelectorDTO();
            SetPropertyValue(tripDto, nameof(TripSelectorDTO.DeviceUid), columnNames.DeviceUid, dictionaryWithValues, dictionaryWithTypes);
            SetPropertyValue(tripDto, nameof(TripSelectorDTO.TripId), columnNames.TripId, dictionaryWithValues, dictionaryWithTypes);
            SetPropertyValue(tripDto, nameof(TripSelectorDTO.Duration), columnNames.Duration, dictionaryWithValues, dictionaryWithTypes);
            SetPropertyValue(tripDto, nameof(TripSelectorDTO.StartTimestamp), columnNames.StartTimestamp, dictionaryWithValues, dictionaryWithTypes);
            SetPropertyValue(tripDto, nameof(TripSelectorDTO.EndTimestamp), columnNames.EndTimestamp, dictionaryWithValues, dictionaryWithTypes);
            SetPropertyValue(tripDto, nameof(TripSelectorDTO.Mileage), columnNames.Mileage, dictionaryWithValues, dictionaryWithTypes);

            return tripDto;
        }

        /// <summary>
        /// Builds the trip point DTO from dictionary.
        /// </summary>
        /// <returns>The trip point DTO from dictionary.</returns>
        /// <param name="dictionaryWithValues">Dictionary with values.</param>
        /// <param name="dictionaryWithTypes">Dictionary with types.</param>
        public TripPointDTO BuildTripPointDTOFromDictionary(MapTripsColumnNames columnNames, Dictionary<string, string> dictionaryWithValues, Dictionary<string, string> dictionaryWithTypes)
        {
            // Only trip id and coordinates are read; any other columns in the row are ignored.
            TripPointDTO tripPointDto = new TripPointDTO();
            SetPropertyValue(tripPointDto, nameof(TripPointDTO.TripId), columnNames.TripId, dictionaryWithValues, dictionaryWithTypes);
            SetPropertyValue(tripPointDto, nameof(TripPointDTO.Latitude), columnNames.Latitude, dictionaryWithValues, dictionaryWithTypes);
            SetPropertyValue(tripPointDto, nameof(TripPointDTO.Longitude), columnNames.Longitude, dictionaryWithValues, dictionaryWithTypes);

            return tripPointDto;
        }

        /// <summary>
        /// The type name of the column, not the type of the property, chooses the conversion, so
        /// each property must already have the type that conversion produces (string, long or
        /// double), or SetValue throws.
        /// </summary>
        private void SetPropertyValue(Object dtoObject, string propertyName, string propertyKey, Dictionary<string, string> dictionaryWithValues, Dictionary<string, string> dictionaryWithTypes)
        {
            // A column must be present in both dictionaries; otherwise the property is left
            // unchanged.
            if (dictionaryWithValues.ContainsKey(propertyKey) && dictionaryWithTypes.ContainsKey(propertyKey))
            {
                if (dictionaryWithTypes[propertyKey] == "TEXT")
                {
                    // TEXT values are assigned as the raw string without conversion.
                    dtoObject.GetType().GetProperty(propertyName).SetValue(dtoObject, dictionaryWithValues[propertyKey]);
                }
                else if (dictionaryWithTypes[propertyKey] == "TIMESTAMP")
                {
                    // Parsed as a whole number with no culture given, so "1500" gives 1500L, while
                    // "1500.5" or an empty string throws a FormatException.
                    long value = Convert.ToInt64(dictionaryWithValues[propertyKey]);
                    dtoObject.GetType().GetProperty(propertyName).SetValue(dtoObject, value);
                }
                else if (dictionaryWithTypes[propertyKey] == "UUID")
                {
                    // UUID values are handled like TEXT and also stay strings.
                    dtoObject.GetType().GetProperty(propertyName).SetValue(dtoObject, dictionaryWithValues[propertyKey]);
                }
                else if (dictionaryWithTypes[propertyKey] == "DECIMAL")
                {
                    // The invariant culture makes "48.25" parse as 48.25 whatever the current
                    // culture's decimal separator is. Type names other than the four handled ones
                    // are skipped.
                    double value = Convert.ToDouble(dictionaryWithValues[propertyKey], CultureInfo.InvariantCulture);
                    dtoObject.GetType().GetProperty(propertyName).SetValue(dtoObject, value);
                }
            }
        }
    }
}
