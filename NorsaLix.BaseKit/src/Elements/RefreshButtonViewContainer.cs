/*
 * A ButtonContainer whose only change is to report the grid default size.
 */
using Newtonsoft.Json;
namespace NorsaLix.BaseKit.Elements
{
    public class RefreshButtonViewContainer: ButtonContainer
    {
        public override Size DefaultSize {
            get {
                return DefaultSizes.Grid;
            }
        }

    }
}
