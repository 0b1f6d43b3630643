/*
 * Supplies the Syncfusion data grid with its colors, taking border, text and header colors from
 * the GridContainer given at construction and falling back to DefaultColors hex values wherever
 * the container leaves one null. Each getter reads the container again and converts the hex string
 * with Color.FromHex on every call.
 */
using Syncfusion.SfDataGrid.XForms;
using NorsaLix.BaseKit.Elements;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class GridStyle : DataGridStyle
    {
        GridContainer _container;

        public GridStyle(GridContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Uses the record background color, so a selected row is drawn with the same background as
        /// any other row.
        /// </summary>
        public override Color GetSelectionBackgroundColor()
        {
            return Color.FromHex(DefaultColors.GridRecordBackground);
        }

        public override Color GetRecordBackgroundColor()
        {
            return Color.FromHex(DefaultColors.GridRecordBackground);
        }

        public override Color GetBorderColor()
        {
            return Color.FromHex(_container.BorderColor ?? DefaultColors.GridBorder);
        }

        public override Color GetHeaderForegroundColor()
        {
            return Color.FromHex(_container.Header.TextColor ?? DefaultColors.GridForeground);
        }

        public override Color GetRecordForegroundColor()
        {
            return Color.FromHex(_container.TextColor ?? DefaultColors.GridForeground);
        }

        public override Color GetHeaderBackgroundColor()
        {
            return Color.FromHex(_container.Header.BackgroundColor ?? DefaultColors.GridHeaderBackground);
        }

        public override Color GetHeaderBorderColor()
        {
            return Color.FromHex(_container.BorderColor ?? DefaultColors.GridBorder);            
        }
    }
}
