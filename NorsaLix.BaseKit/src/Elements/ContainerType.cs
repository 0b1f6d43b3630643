/*
 * Declares layout orientation and the container kinds a UI structure can use.
 */
namespace NorsaLix.BaseKit.Elements
{

    /// <summary>
    /// Orientation for arranging child views.
    /// </summary>
    public enum LayoutType { Vertical, Horizontal }

    /// <summary>
    /// Invalid is the first member and so equals 0, the default value of an uninitialised
    /// ContainerType.
    /// </summary>
    public enum ContainerType
    {
        Invalid,
        Container,
        Button,
        Map,
        Histogram,
        Image,
        Toggle,
        Text,
        WorkflowButton,
        Select,
        Table,
        Input,
        Separator,
        TextData,
        WorkflowToggle,
        Form,
        ValidateButton,
        ARContainer,
        TabContainer,
        DeviceSelectionButton,
        LinearGauge,
        MapOptions,
        CircularGauge,
        LineChart,
        BarChart,
        UserData,
        DeviceData,
        AppGrep,
        Timer,
        Datetime,
        Grid
    }
}
