/*
 * One sensor's activity: type, id and name, a start and end time, location, free-form extra data
 * and two GUID tokens. No property has a JSON attribute, so Json.NET maps them by their C# names.
 */
using System;
using Newtonsoft.Json;



namespace NorsaLix.BaseKit.DTOs
{
    public class DeviceRecord : BaseRecord
    {

        public SensorType Type { get; set; }

        public long SensorId { get; set; }

        public string SensorName { get; set; }

        public string OtherData { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public int LocationId { get; set; }

        public string LocationName { get; set; }

        #region Deserialized Off Others Call returns
        public Guid Token1 { get; set; }

        public Guid Token2 { get; set; }

        public DeviceRecord() { }

        #endregion
    }
}
