/*
 * Target platforms for push: Android, iOS, Windows Phone and Windows.
 */
namespace NorsaLix.BaseKit.Push
{
    public enum DeviceType
    {
        Android,
        iOS,
        WindowsPhone,
        Windows
    }
}
