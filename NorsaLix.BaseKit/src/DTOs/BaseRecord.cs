/*
 * SQLite base row whose string ID is the table's primary key.
 */
using SQLite;

namespace NorsaLix.BaseKit.DTOs
{
    public class BaseRecord
    {
        [PrimaryKey]
        public string ID { get; set; }

        public string ComponentID { get; set; }
    }
}
