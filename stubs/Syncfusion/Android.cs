// Stand-ins for the Android pieces that the linked 005 TreeView.Android.cs names (Android.Runtime.PreserveAttribute, the Syncfusion Android TreeView Action enum), not served here.
namespace Android.Runtime
{
    internal sealed class PreserveAttribute : System.Attribute { public bool AllMembers; }
}

namespace Syncfusion.Android.TreeView
{
    internal enum Action { RequestStatus, PopulateNodes }
}
