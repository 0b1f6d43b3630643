/*
 * Eight backend data categories, from clients and streams to plain JSON.
 */
namespace NorsaLix.BaseKit.Elements
{
    public enum BackendDataType
    {
        CLIENT,
        FEATURE,
        DEVICE,
        USER,
        STREAM,
        CLIENT_FEATURE,
        CLIENT_DATA,
        JSON
    }
}
