/*
 * A button container whose constructor sets ReloadIntervalSeconds to zero on every new instance.
 */
namespace NorsaLix.BaseKit.Elements
{
    public class DeviceSelectionButtonContainer:ButtonContainer
    {
        public DeviceSelectionButtonContainer()
        {
            ReloadIntervalSeconds = 0;
        }
    }
}
