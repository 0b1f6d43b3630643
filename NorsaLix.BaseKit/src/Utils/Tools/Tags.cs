/*
 * Each member carries its string form in a StringValue attribute.
 */
namespace NorsaLix.BaseKit.Utils.Tools
{
    public enum Tags
    {
        [StringValue("age")]
        datetime,
        [StringValue("label")]
        date,
        [StringValue("placeholder")]
        time
    }

}
