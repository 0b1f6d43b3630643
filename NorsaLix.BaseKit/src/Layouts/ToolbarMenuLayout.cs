/*
 * Builds an overlay row for a toolbar menu: a transparent button on the left that hides the menu
 * when tapped, and a bordered vertical list with one button per toolbar item, sorted by Order.
 * DoLayout sizes the whole row, the menu (0.8 of the width) and the dismiss button (the remaining
 * 0.2) from UITools.CalculateAbsoluteSize, then rebuilds the children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Utils.Tools;
using Xamarin.Forms;
using Size = NorsaLix.BaseKit.Elements.Size;

namespace NorsaLix.BaseKit.Layouts
{
  public class ToolbarMenuLayout : StackLayout
  {
    /// <summary>
    /// Fraction of the width given to the menu; the dismiss button gets 1 minus this.
    /// </summary>
    private const double contextMenuWidthFactor = .8;

    Button InvisibleButton { get; set; }
    RelativeLayout BorderLayout { get; set; }
    ToolbarMenuStyle ToolbarMenuStyle { get; set; }
    StackLayout StackLayoutContextMenu { get; set; }

    bool IsPerformingLayout { get; set; }
    public ToolbarMenuLayout(List<ToolbarItem> items, Action hideMenuAction, ToolbarMenuStyle style)
    {
      this.Orientation = StackOrientation.Horizontal;
      this.ToolbarMenuStyle = style;

      // Sorts the caller's list in place, so the caller sees the new order too.
      items.Sort((a, b) => { return a.Order.CompareTo(b.Order); });

      InvisibleButton = new Button()
      {
        BackgroundColor = Color.Transparent,
        Text = string.Empty,
        Command = new Command(() =>
        {
          hideMenuAction();
        })
      };

      StackLayoutContextMenu = new StackLayout();
      BorderLayout = new RelativeLayout();

      BorderLayout.BackgroundColor = Color.FromHex(style.BorderColor);
      StackLayoutContextMenu.BackgroundColor = Color.FromHex(style.BackgroundColor);
      StackLayoutContextMenu.Orientation = StackOrientation.Vertical;

      StackLayoutContextMenu.VerticalOptions = LayoutOptions.StartAndExpand;

      foreach (var item in items)
      {
        var button = new Button()
        {
          Text = item.Text,
          BackgroundColor = Color.FromHex(style.BackgroundColor),
          BorderColor = Color.Transparent,
          CornerRadius = 0,
          BorderWidth = 0,
          Command = new Command(() =>
          {
            // Hides the menu before running the item's command with its CommandParameter, both on
            // the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
              hideMenuAction();
              item.Command.Execute(item.CommandParameter);
            });
          })
        };

        StackLayoutContextMenu.Children.Add(button);
      }

      this.DoLayout();
    }

    private void CalculateSize()
    {
      Size s = UITools.CalculateAbsoluteSize(new Size(1, 1), false);
      this.WidthRequest = s.Width;
      this.HeightRequest = s.Height;
    }

    public void DoLayout()
    {
      // Guards against re-entry while the children are being rebuilt.
      if (IsPerformingLayout)
        return;

      IsPerformingLayout = true;

      CalculateSize();

      Size contextMenuSize = UITools.CalculateAbsoluteSize(new Size(contextMenuWidthFactor, 1), false);
      Size invisibleButtonSize = UITools.CalculateAbsoluteSize(new Size(1 - contextMenuWidthFactor, 1), true);
      InvisibleButton.WidthRequest = invisibleButtonSize.Width;
      InvisibleButton.HeightRequest = invisibleButtonSize.Height;

      BorderLayout.Children.Clear();
      // Insets the menu by BorderSize at the left, top and bottom so the border colour shows
      // there; because the width shrinks by one BorderSize, the right edge touches the layout's
      // edge. Example: menu 300 wide and 600 high with BorderSize 2 gives a list at (2,2) sized
      // 298 by 596.
      BorderLayout.Children.Add(
          StackLayoutContextMenu,
          Constraint.Constant(ToolbarMenuStyle.BorderSize),
          Constraint.Constant(ToolbarMenuStyle.BorderSize),
          Constraint.Constant(contextMenuSize.Width - ToolbarMenuStyle.BorderSize),
         Constraint.Constant(contextMenuSize.Height - (ToolbarMenuStyle.BorderSize * 2)));


      BorderLayout.WidthRequest = contextMenuSize.Width;
      BorderLayout.HeightRequest = contextMenuSize.Height;

      StackLayoutContextMenu.WidthRequest = contextMenuSize.Width - ToolbarMenuStyle.BorderSize;
      StackLayoutContextMenu.HeightRequest = contextMenuSize.Height - (ToolbarMenuStyle.BorderSize * 2);

      // Clearing first lets DoLayout run repeatedly without adding duplicate children.
      this.Children.Clear();
      this.Children.Add(InvisibleButton);
      this.Children.Add(BorderLayout);

      IsPerformingLayout = false;
    }
  }
}
