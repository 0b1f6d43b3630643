/*
 * An input container whose constructor sets ReloadIntervalSeconds to zero on every new instance.
 */
namespace NorsaLix.BaseKit.Elements
{
    public class DeviceSelectionDirectInputContainer : InputContainer
    {
        public DeviceSelectionDirectInputContainer()
        {
            ReloadIntervalSeconds = 0;
        }
    }
}
