/*
 * Renders one table row as a horizontal strip of centered text labels with a separator box before
 * and after each label. Setting Values rebuilds the whole layout. Changes to CellWidth, TextColor
 * and FontFamily update the existing labels in place. SeparatorSize and SeparatorColor are read
 * only during a rebuild, so changing them has no visible effect until Values is set again.
 */
using System;
using System.Text;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class TableRowViewCell : ViewCell
    {
        /// <summary>
        /// The property is registered under the name of Values, so OnPropertyChanged matches on
        /// that name.
        /// </summary>
        public static readonly BindableProperty RowValuesProperty = BindableProperty.Create(nameof(Values), typeof(string[]), typeof(TableRowViewCell), default(string[]), BindingMode.TwoWay);
        public static readonly BindableProperty RowIdProperty = BindableProperty.Create(nameof(RowId), typeof(int), typeof(TableRowViewCell), null, BindingMode.TwoWay);
        public static readonly BindableProperty CellWidthProperty = BindableProperty.Create(nameof(CellWidth), typeof(double), typeof(TableRowViewCell), null, BindingMode.TwoWay);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(string), typeof(TableRowViewCell), default(string), BindingMode.TwoWay);
        public static readonly BindableProperty SeparatorSizeProperty = BindableProperty.Create(nameof(SeparatorSize), typeof(double), typeof(TableRowViewCell), null, BindingMode.TwoWay);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(string), typeof(TableRowViewCell), default(string), BindingMode.TwoWay);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(TableRowViewCell), default(string), BindingMode.TwoWay);


        StackLayout Layout { get; set; }
        /// <summary>
        /// Private, so it is set only through RowValuesProperty, for example by a binding, and each
        /// set rebuilds the row.
        /// </summary>
        string[] Values { get { return (string[])GetValue(RowValuesProperty); } set { SetValue(RowValuesProperty, value); } }
        public int RowId { get { return (int)GetValue(RowIdProperty); } set { SetValue(RowIdProperty, value); } }
        public double CellWidth { get { return (double)GetValue(CellWidthProperty); } set { SetValue(CellWidthProperty, value); } }
        public string SeparatorColor { get { return (string)GetValue(SeparatorColorProperty); } set { SetValue(SeparatorColorProperty, value); } }
        public double SeparatorSize { get { return (double)GetValue(SeparatorSizeProperty); } set { SetValue(SeparatorSizeProperty, value); } }
        public string TextColor { get { return (string)GetValue(TextColorProperty); } set { SetValue(TextColorProperty, value); } }
        public string FontFamily { get { return (string)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == RowValuesProperty.PropertyName)
            {
                // A full rebuild is needed because the number of labels follows the array length.
                CreateView();
            }
            else if (propertyName == CellWidthProperty.PropertyName)
            {
                UpdateCellWidth();
            }
			else if (propertyName == TextColorProperty.PropertyName)
            {
				UpdateTextColor();
            }
			else if (propertyName == FontFamilyProperty.PropertyName)
            {
				UpdateFontFamily();
            }
        }

        void UpdateFontFamily()
        {
			// Layout is null until Values is first set; the current font is then applied when the
			// labels are created.
			if (Layout != null)
			{
				foreach (var view in Layout.Children)
				{
					var value = view as Label;

					if (value != null)
					{
						value.FontFamily = FontFamily;
					}
				}
			}
        }

        void UpdateTextColor()
        {
            if (Layout != null)
            {
                foreach (var view in Layout.Children)
                {
                    var value = view as Label;

                    if (value != null)
                    {
						value.TextColor = Color.FromHex(TextColor);
                    }
                }
            }
        }

        void UpdateCellWidth()
        {
            if (Layout != null)
            {
                foreach (var view in Layout.Children)
                {
                    // Only labels get CellWidth; separator boxes keep SeparatorSize.
                    if (view is Label)
                    {
                        view.WidthRequest = CellWidth;
                    }
                }
            }
        }

        void CreateView()
        {
            // Read once up front so every child in this build shares the same values.
            double cellWidth = CellWidth;
            double separatorSize = SeparatorSize;
            // A null SeparatorColor falls back to Color.Default instead of being parsed.
            Color separatorColor = SeparatorColor != null ? Color.FromHex(SeparatorColor) : Color.Default;
            var values = Values;

            Layout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(0),
                Spacing = 0
            };

			// This leading separator means n values produce 2n+1 children; ["A","B"] gives Box,
			// Label, Box, Label, Box.
			Layout.Children.Add(new BoxView 
			{
				WidthRequest = separatorSize,
				Color = separatorColor,
			});

            // A null array leaves only the leading separator.
            if (values != null)
            {
                foreach (var item in values)
                {
                    // Labels are built with the current TextColor and FontFamily; later changes of
                    // those properties update the existing labels.
                    Layout.Children.Add(new Label
                    {
                        Text = GetFormattedValue(item),
                        FontSize = DefaultFonts.Size,
                        TextColor = TextColor != null ? Color.FromHex(TextColor) : Color.Default,
                        FontFamily = FontFamily,
						WidthRequest = cellWidth,
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.Center,
						HorizontalTextAlignment = TextAlignment.Center,
						VerticalTextAlignment = TextAlignment.Center
                    });

					Layout.Children.Add(new BoxView
					{
						WidthRequest = separatorSize,
						Color = separatorColor,
					});
                }
            }

            // Replaces the cell's previous content with the new layout.
            View = Layout;
        }

		string GetFormattedValue(string value)
		{
			// IsNullOrEmpty runs first so Trim is never called on null; whitespace-only text trims
			// to empty and also gives "n/a".
			if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value.Trim()))
			{
				return "n/a";
			}

			// A single character is padded with spaces: " x " trims to "x" and becomes " x ",
			// while "ab" stays "ab".
			if (value.Trim().Length < 2)
			{
				return new StringBuilder(" ").Append(value.Trim()).Append(" ").ToString();	
			}

			return value.Trim();
		}
    }
}
