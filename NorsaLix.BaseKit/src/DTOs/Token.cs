/*
 * Token record stored through SQLite and serialized with Json.NET.
 */
using System;
using SQLite;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    public class Token
    {
        /// <summary>
        /// SQLite assigns Id on insert as an auto-increment primary key, and JsonIgnore keeps it
        /// out of JSON.
        /// </summary>
        [JsonIgnore]
        [PrimaryKey][AutoIncrement]
        public int Id { get; set; }
        public string SerialNumber { get; set; }
        public DateTime Generated { get; set; }
        public Guid Value { get; set; }
        public string DeviceIdentifier { get; set; }
    }
}
