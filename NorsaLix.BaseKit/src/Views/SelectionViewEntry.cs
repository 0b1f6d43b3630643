/*
 * One combo box row: Value is submitted and matched, Display is shown.
 */
namespace NorsaLix.BaseKit.Views
{
    public class SelectionViewEntry
    {
        public int ColumnIndex
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }

        public string Display
        {
            get;
            set;
        }
    }
}
