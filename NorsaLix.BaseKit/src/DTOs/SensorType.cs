/*
 * Lists three sensor kinds: gateway, main device, or not defined.
 */
namespace NorsaLix.BaseKit.DTOs
{
    public enum SensorType
    {
        Gateway,
        MainDevice,
        NotDefined
    }
}
