/*
 * A view container that differs from its base only in reporting the histogram default size.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class HistogramContainer : ViewContainer
    {

        public override Size DefaultSize {
            get {
                return DefaultSizes.Histogram;
            }
        }


    }
}
