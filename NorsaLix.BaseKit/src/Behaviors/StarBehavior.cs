using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Behaviors
{
    /// <summary>
    /// Makes a view one star of a rating. The stars of a rating are the siblings in the same
    /// layout whose behaviors share the GroupName, in layout order. Tapping the n-th star sets
    /// Rating to n on every star of the group, and each star is starred when its position is
    /// below the rating.
    /// </summary>
    public class StarBehavior : Behavior<View>
    {
        public static readonly BindableProperty GroupNameProperty =
            BindableProperty.Create(nameof(GroupName), typeof(string), typeof(StarBehavior));

        public static readonly BindableProperty IsStarredProperty =
            BindableProperty.Create(nameof(IsStarred), typeof(bool), typeof(StarBehavior), false, BindingMode.TwoWay);

        public static readonly BindableProperty RatingProperty =
            BindableProperty.Create(nameof(Rating), typeof(int), typeof(StarBehavior), 0, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((StarBehavior)bindable).UpdateIsStarred());

        private View AssociatedView;
        private TapGestureRecognizer TapRecognizer;

        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }

        public bool IsStarred
        {
            get { return (bool)GetValue(IsStarredProperty); }
            set { SetValue(IsStarredProperty, value); }
        }

        public int Rating
        {
            get { return (int)GetValue(RatingProperty); }
            set { SetValue(RatingProperty, value); }
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedView = bindable;
            TapRecognizer = new TapGestureRecognizer();
            TapRecognizer.Tapped += OnTapped;
            bindable.GestureRecognizers.Add(TapRecognizer);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            bindable.GestureRecognizers.Remove(TapRecognizer);
            TapRecognizer.Tapped -= OnTapped;
            TapRecognizer = null;
            AssociatedView = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnTapped(object sender, EventArgs e)
        {
            var group = GetGroup();
            int rating = group.IndexOf(this) + 1;
            foreach (var star in group)
            {
                star.Rating = rating;
            }
        }

        private void UpdateIsStarred()
        {
            int position = GetGroup().IndexOf(this);
            IsStarred = position >= 0 && position < Rating;
        }

        private List<StarBehavior> GetGroup()
        {
            if (AssociatedView == null)
            {
                return new List<StarBehavior>();
            }
            IEnumerable<View> views = AssociatedView.Parent is Layout<View> layout
                ? (IEnumerable<View>)layout.Children
                : new[] { AssociatedView };
            return views.SelectMany(v => v.Behaviors.OfType<StarBehavior>())
                .Where(b => b.GroupName == GroupName)
                .ToList();
        }
    }
}
