/*
 * A Xamarin.Forms Map that adds a two-way bindable Route property; the change callback writes each
 * new value back through the Route setter, which also raises PropertyChanged for "Route".
 */
using System;
using System.Linq.Expressions;
using NorsaLix.BaseKit.DTOs;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace NorsaLix.BaseKit.Views
{
    public class PreviewMapView : Map
    {
        public MapRoute Route
        {
            get
            {
                return (MapRoute)GetValue(RouteProperty);
            }
            set
            {
                SetValue(RouteProperty, value);
                OnPropertyChanged("Route");
            }
        }

        public static BindableProperty RouteProperty => routeProperty;

        /// <summary>
        /// Registered with a new MapRoute() as the default value and a two-way default binding
        /// mode.
        /// </summary>
        private static readonly BindableProperty routeProperty = BindableProperty.Create((Expression<Func<PreviewMapView, MapRoute>>)((PreviewMapView m) => m.Route), new MapRoute(), BindingMode.TwoWay, null, RouteChanged);

        private static void RouteChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((PreviewMapView)bindable).Route = (newValue as MapRoute);
        }
    }
}
