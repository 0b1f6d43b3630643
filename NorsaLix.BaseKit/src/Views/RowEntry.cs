/*
 * Holds one list row: an id, an image, a name and its cell texts.
 */
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class RowEntry
    {
        public long Id { get; set; }
        public ImageSource Image { get; set; }
        public string Name { get; set; }

        public string[] CellEntries { get; set; }
    }
}
