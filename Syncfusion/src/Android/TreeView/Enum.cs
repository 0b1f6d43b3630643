/*
 * Declares the enumerations used by the Android tree view, among them the Action value passed to
 * RequestLoadOnDemand, expander placement, scroll targets, selection modes and touch gestures.
 */
namespace Syncfusion.Android.TreeView
{
    /// <summary>
    /// PreserveAttribute with AllMembers keeps the linker from removing these members;
    /// AnimationType below carries no such attribute.
    /// </summary>
    [global::Android.Runtime.PreserveAttribute(AllMembers = true)]
    public enum Action
    {
        RequestStatus, 
        PopulateNodes 
    }

internal enum AnimationType
    {
        None,
        FadeIn,
        Transform
    }
    [global::Android.Runtime.PreserveAttribute(AllMembers = true)]
    public enum ExpandActionTarget
    {
        Expander,
        Node
    }
    [global::Android.Runtime.PreserveAttribute(AllMembers = true)]
    public enum ExpanderPosition
    {
        Start,
        End
    }

    [global::Android.Runtime.PreserveAttribute(AllMembers = true)]
    public enum ItemType
    {
        Node
    }
    [global::Android.Runtime.PreserveAttribute(AllMembers = true)]
    public enum ScrollToPosition
    {
Start,
        MakeVisible,
        Center,
        End
    }

    [global::Android.Runtime.PreserveAttribute(AllMembers = true)]
    public enum SelectionMode
    {
        Single,
        SingleDeselect,
        Multiple,
        None
    }

    [global::Android.Runtime.PreserveAttribute(AllMembers = true)]
    public enum TouchGesture
    {
        Tap,
        DoubleTap,
        Hold
    }
}
