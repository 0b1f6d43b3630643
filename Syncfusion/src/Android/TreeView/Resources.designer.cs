#pragma warning disable 1591

namespace Syncfusion.Android.TreeView {
	
	
	/// <summary>
	///  Auto-generated class that contains design time references to the resources in this project.
	///   Build action: AndroidResource
	///  Resource ID formats:
	///    Object.staticField
	///    Object.nestedObject.staticField
	///  Example JSON containing an identifier:
	///    instrumentation: {"targetPackage":"org.xamarin.myapp","label":"App UI Instrumentation Tests","name":"org.xamarin.ui_tests.android.TestRunner"}
	///    view: android:id/title
	///    string: @string/app_name
	///    drawable: @drawable/icon
	///    layout: @layout/main
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		public Resource() {
		}
		public partial class Attribute {
			
			// aapt resource value: 0x7f010004
			public static int childProperty = 2130771972;
			
			// aapt resource value: 0x7f010005
			public static int expanderWidth = 2130771973;
			
			// aapt resource value: 0x7f010006
			public static int indentation = 2130771974;
			
			// aapt resource value: 0x7f010007
			public static int itemHeight = 2130771975;
			
			// aapt resource value: 0x7f010000
			public static int layoutManager = 2130771968;
			
			// aapt resource value: 0x7f010002
			public static int reverseLayout = 2130771970;
			
			// aapt resource value: 0x7f010001
			public static int spanCount = 2130771969;
			
			// aapt resource value: 0x7f010003
			public static int stackFromEnd = 2130771971;
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public partial class Dimension {
			
			// aapt resource value: 0x7f040000
			public static int item_touch_helper_max_drag_scroll_per_frame = 2130968576;
			
			// aapt resource value: 0x7f040001
			public static int item_touch_helper_swipe_escape_max_velocity = 2130968577;
			
			// aapt resource value: 0x7f040002
			public static int item_touch_helper_swipe_escape_velocity = 2130968578;
			
			static Dimension() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Dimension() {
			}
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f020000
			public static int NodeCollapse = 2130837504;
			
			// aapt resource value: 0x7f020001
			public static int NodeExpand = 2130837505;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7f050001
			public static int BorderView = 2131034113;
			
			// aapt resource value: 0x7f050000
			public static int item_touch_helper_previous_elevation = 2131034112;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f030000
			public static int treeviewborderlayout = 2130903040;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Styleable {
			
			// aapt resource value: [0x010100c4,0x7f010000,0x7f010001,0x7f010002,0x7f010003]
			public static int[] RecyclerView = new int[] {
					16842948,
					2130771968,
					2130771969,
					2130771970,
					2130771971};
			
			// aapt resource value: 0
			public static int RecyclerView_android_orientation = 0;
			
			// aapt resource value: 1
			public static int RecyclerView_layoutManager = 1;
			
			// aapt resource value: 3
			public static int RecyclerView_reverseLayout = 3;
			
			// aapt resource value: 2
			public static int RecyclerView_spanCount = 2;
			
			// aapt resource value: 4
			public static int RecyclerView_stackFromEnd = 4;
			
			// aapt resource value: [0x7f010004,0x7f010005,0x7f010006,0x7f010007]
			public static int[] SfTreeView = new int[] {
					2130771972,
					2130771973,
					2130771974,
					2130771975};
			
			// aapt resource value: 0
			public static int SfTreeView_childProperty = 0;
			
			// aapt resource value: 1
			public static int SfTreeView_expanderWidth = 1;
			
			// aapt resource value: 2
			public static int SfTreeView_indentation = 2;
			
			// aapt resource value: 3
			public static int SfTreeView_itemHeight = 3;
			
			static Styleable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Styleable() {
			}
		}
	}
}
#pragma warning restore 1591
