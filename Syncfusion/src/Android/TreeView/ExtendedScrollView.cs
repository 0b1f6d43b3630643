/*
 * Provides the vertical scroll host of the tree view, a ScrollView whose first child is the
 * TreeNodeContainer and whose parent is the SfTreeView. Every scroll change is forwarded to the
 * container as its new scroll offset, which decides which rows get realized. Fling and
 * smooth-scroll frames come from the base ScrollView's private OverScroller, fetched by reflection
 * in the constructor, and each frame's position is applied through a main-looper Handler that also
 * posts the Loaded event. Dispose drops both the scroller reference and the handler.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Java.Lang.Reflect;
using Syncfusion.Android.TreeView.Control.Helpers;
using Class = Java.Lang.Class;

namespace Syncfusion.Android.TreeView
{
    [global::Android.Runtime.PreserveAttribute(AllMembers = true)]
    internal class ExtendedScrollView : ScrollView
    {
        #region Private Members

        /// <summary>
        /// Bound to the main looper so scroll updates and the Loaded event run on the UI thread;
        /// set to null in Dispose.
        /// </summary>
        private Handler mainHandler;
        #endregion

        #region Constructor

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Reviewed. Suppression is OK here.")]
        public ExtendedScrollView(Context context)
            : base(context)
        {
            this.SmoothScrollingEnabled = true;
            SetBackgroundColor(Color.Transparent);

            if (Build.VERSION.SdkInt > BuildVersionCodes.Kitkat)
            {
                this.NestedScrollingEnabled = true;
            }

            // Fills Scroller by reflection. If the lookup fails, Scroller stays null and
            // ComputeScroll falls back to the base scroll handling.
            this.GetScroller();
            this.mainHandler = new Handler(Looper.MainLooper);
        }
        #endregion

        #region Internal Properties

        /// <summary>
        /// Refers to the base ScrollView's own OverScroller rather than a separate one, so reading
        /// it sees the animation the base class started; null if reflection failed or after
        /// Dispose.
        /// </summary>
        internal OverScroller Scroller { get; set; }

        #endregion

        #region Private Properties

        #region Container

        /// <summary>
        /// Yields null when there is no child, when the first child is not a TreeNodeContainer, or
        /// when the lookup throws.
        /// </summary>
        private TreeNodeContainer Container
        {
            get
            {
                try
                {
                    return this.ChildCount > 0 ? this.GetChildAt(0) as TreeNodeContainer : null;
                }
                catch
                {
                    return null;
                }
            }
        }
        #endregion

        #region TreeView

        private SfTreeView TreeView
        {
            get { return this.Handle != IntPtr.Zero ? this.Parent as SfTreeView : null; }
        }

        #endregion

        #endregion

        #region Override Methods

        #region OnTouchEvent

        public override bool OnTouchEvent(MotionEvent e)
        {
            // The base result is ignored and true is returned, so this view claims every touch
            // event it receives, even ones the base ScrollView declined.
            base.OnTouchEvent(e);
            return true;
        }

        #endregion

        #region ComputeScroll

        public override void ComputeScroll()
        {
            if (this.Scroller == null)
            {
                base.ComputeScroll();
                return;
            }

            // ComputeScrollOffset advances the animation to the current time and returns false
            // once it has finished, so nothing is posted after the last frame.
            if (!this.Scroller.ComputeScrollOffset())
            {
                return;
            }

            Java.Lang.Runnable updateScroll = new Java.Lang.Runnable(() =>
            {
                // Checked again inside the runnable because disposal or detaching can happen
                // between posting and running.
                if (this.Container != null && Scroller != null && this.TreeView != null)
                {
                    // Stops the animation when it is unfinished but already at its final Y, or
                    // when it is overscrolled with a final Y between 0 and ScrollY; for example
                    // ScrollY 500 and FinalY 300 while overscrolled aborts instead of moving.
                    if ((!Scroller.IsFinished && Scroller.FinalY == ScrollY) || (Scroller.FinalY < ScrollY && Scroller.FinalY > 0 && Scroller.IsOverScrolled))
                    {
                        Scroller.AbortAnimation();
                    }
                    else
                    {
                        this.ScrollTo(Scroller.CurrX, Scroller.CurrY);
                        // Invalidating schedules another draw, which calls ComputeScroll again for
                        // the next animation frame.
                        this.PostInvalidate();
                    }
                }
            });

            if (this.mainHandler != null)
            {
                this.mainHandler.Post(updateScroll);
            }
        }
        #endregion

        #region OnAttachedToWindow

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            this.HorizontalScrollBarEnabled = false;
            // IsScrollBarVisible is read once at attach time, so a later change to it is not
            // applied by this method.
            this.VerticalScrollBarEnabled = this.TreeView.IsScrollBarVisible;
        }

        #endregion

        #region On Scroll Changed

        protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
            base.OnScrollChanged(l, t, oldl, oldt);

            if (Container != null)
            {
                this.Container.ExtendedScrollView_Scrolled(l, t, oldl, oldt);
            }
        }
        #endregion

        #region MeasureChildWithMargins

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("StyleCop.CSharp.ReadabilityRules", "SA1126:PrefixCallsCorrectly", Justification = "Reviewed.")]
        protected override void MeasureChildWithMargins(View child, int parentWidthMeasureSpec, int widthUsed, int parentHeightMeasureSpec, int heightUsed)
        {
            var widthMode = MeasureSpec.GetMode(parentWidthMeasureSpec);
            var heightMode = MeasureSpec.GetMode(parentHeightMeasureSpec);

            ////Width and height size calculation
            var sizeCalculation = new System.Drawing.Size(MeasureSpec.MakeMeasureSpec(parentWidthMeasureSpec, widthMode), MeasureSpec.MakeMeasureSpec(parentHeightMeasureSpec, heightMode));
            // The used width and height are not subtracted; the child is measured from the parent
            // specs with their own modes reapplied, then resolved against those same specs.
            child.Measure(ResolveSize(sizeCalculation.Width, parentWidthMeasureSpec), ResolveSize(sizeCalculation.Height, parentHeightMeasureSpec));
            sizeCalculation = new System.Drawing.Size();
        }
        #endregion

        #region OnMeasure

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            //// Triggers TreeView.Loaded event only once
            if (!this.TreeView.IsLoadedEventFired && this.TreeView.IsViewLoaded)
            {
                // Posted rather than raised inline so handlers run after the current measure pass;
                // the check repeats on every measure until IsLoadedEventFired is true.
                Java.Lang.Runnable raiseLoadedEvent = new Java.Lang.Runnable(() =>
                {
                    if (this.TreeView != null)
                    {
                        this.TreeView.RaiseTreeViewLoadedEvent();
                    }
                });

                this.mainHandler.Post(raiseLoadedEvent);
            }

            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }
        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            Scroller = null;

            if (this.mainHandler != null)
            {
                this.mainHandler.Dispose();
                this.mainHandler = null;
            }

            GC.SuppressFinalize(this);
            base.Dispose(disposing);
        }
        #endregion

        #endregion

        #region Private Method

        #region GetScroller

        private void GetScroller()
        {
            try
            {
                var cls = this.Class;
                do
                {
                    // Walks up from the runtime Java class because mScroller is declared on
                    // android.widget.ScrollView itself and GetDeclaredField does not search
                    // superclasses.
                    cls = cls.Superclass;
                }
                while (!cls.Name.Equals("android.widget.ScrollView"));

                var field = cls.GetDeclaredField("mScroller");
                field.Accessible = true;

                this.Scroller = (OverScroller)field.Get(this);
            }
            catch (NoSuchFieldException e)
            {
                e.PrintStackTrace();
            }
            catch (Java.Lang.IllegalArgumentException e)
            {
                e.PrintStackTrace();
            }
            catch (Java.Lang.IllegalAccessException e)
            {
                e.PrintStackTrace();
            }
        }
        #endregion

        #endregion
    }
}
