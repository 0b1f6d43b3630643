using Syncfusion.SfDataGrid.XForms;

namespace NorsaLix.BaseKit.Utils.Miscellaneous.Table
{
    using NorsaLix.BaseKit.Elements.Reporting.Renderers;
    using Xamarin.Forms;

    //As CustomStyleTable inherits DataGridStyle, it allows the user to apply their preferred colors to the table header, rows and borders.
    public class CustomStyleTable : DataGridStyle
    {
        /// <summary>
        /// The colours are read from the container on each call, so its current values apply
        /// whenever the grid asks.
        /// </summary>
        private TableReportContainer Container;

        public CustomStyleTable(TableReportContainer container)
        {
            Container = container;
        }

        //Method to return header background color.
        public override Color GetHeaderBackgroundColor()
        {
            // An empty header or row colour falls back to white. An empty grid-line colour falls
            // back to black.
            if (string.IsNullOrEmpty(Container.HeaderColor))
            {
                return Color.FromHex("#ffffff");
            }
            return Color.FromHex(Container.HeaderColor);
        }

        //Method to return row background color.
        public override Color GetRecordBackgroundColor()
        {
            if (string.IsNullOrEmpty(Container.BackgroundColor))
            {
                return Color.FromHex("#ffffff");
            }
            return Color.FromHex(Container.BackgroundColor);
        }

        public override Color GetBorderColor()
        {
            if (!string.IsNullOrEmpty(Container.GridLineColor))
            {
                return Color.FromHex(Container.GridLineColor);
            }
            return Color.Black;
        }
    }
}
