/*
 * Relays AR target notifications as three events: a target became visible, became invisible, or
 * reported its position while visible. Each On method raises its event on the UI thread through
 * Device.BeginInvokeOnMainThread, so handlers may change views.
 */
#region Namespaces

using System;
using NorsaLix.BaseKit.Renderers;
using Xamarin.Forms;
#endregion

namespace NorsaLix.BaseKit.Views
{
    public class ARView : BaseView
    {

        public event EventHandler<String> TargetBecameVisible;
        public event EventHandler<String> TargetBecameInvisible;
        public event EventHandler<TargetVisibleEventArgs> TargetVisible;

        public void OnTargetBecameVisible(String name)
        {
            // Nothing is queued when there are no subscribers, and the handler is read again
            // inside the callback because subscribers may change before it runs.
            if (TargetBecameVisible != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TargetBecameVisible?.Invoke(this, name);
                });
            }
        }

        public void OnTargetBecameInvisible(String name)
        {
            if (TargetBecameInvisible != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TargetBecameInvisible?.Invoke(this, name);
                });
            }
        }

        public void OnTargetVisible(TargetVisibleEventArgs ev)
        {
            if (TargetVisible != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TargetVisible?.Invoke(this, ev);
                });
            }
        }
    }
}
