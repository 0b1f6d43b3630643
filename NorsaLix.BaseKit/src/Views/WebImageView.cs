/*
 * WebView subclass that adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class WebImageView : WebView
    {
        public WebImageView()
        {
        }
    }
}
