/*
 * Shows a stored map snapshot by loading the bitmap saved under the element's SnapshotStoreKey
 * from the key-value store service and placing it in an ImageView.
 */
using System;

using Android.Content;
using Android.Views;
using Android.Widget;
using NorsaLix.BaseKit.Views;
using Xamarin.Forms.Platform.Android;
using NorsaLix.BaseKit.Services;
using XLabs.Ioc;
using Android.Graphics;

namespace NorsaLix.BaseKit.Droid.Renderers
{
    public class MapSnapshotViewRenderer : ViewRenderer<MapSnapshotView, View>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<MapSnapshotView> e)
        {
            base.OnElementChanged(e);

            MapSnapshotView cell = Element;

            ImageView img = new ImageView(Context);

            try
            {
                // The stored object must be an Android Bitmap, otherwise the cast throws.
                Bitmap imageBitmap = (Bitmap)Resolver.Resolve<IKeyValueStoreService>().LoadObject(cell.SnapshotStoreKey);
                img.SetImageBitmap(imageBitmap);
            }
            catch (Exception)
            {

            }

            SetNativeControl(img);
        }


        public MapSnapshotViewRenderer(Context context) : base(context)
        {
        }
    }
}
