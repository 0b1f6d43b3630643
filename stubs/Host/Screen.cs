// Stand-in for the phone's screen and touch input: shows the current page as numbered lines of
// text and carries out the typed commands (show, tap, hold, type, pick, back, answer, wait); lists
// raise ItemAppearing for the rows they show.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public sealed class Screen
    {
        public const double Width = 360;
        public const double Height = 640;


        private readonly List<Question> _questions = new List<Question>();
        private readonly List<string> _notes = new List<string>();
        private readonly List<object> _targets = new List<object>();
        private readonly System.Runtime.CompilerServices.ConditionalWeakTable<ListView, HashSet<object>> _appeared = new System.Runtime.CompilerServices.ConditionalWeakTable<ListView, HashSet<object>>();
        private Page _shown;

        private sealed class Question
        {
            public string Text;
            public Action<string> Answer;
        }

        public Screen()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
                AddQuestion("alert \"" + args.Title + "\": " + args.Message + Buttons(args.Accept, args.Cancel),
                    text => args.SetResult(args.Accept != null && string.Equals(text, args.Accept, StringComparison.OrdinalIgnoreCase))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
                AddQuestion("choose \"" + args.Title + "\":" + Buttons(args.Buttons.Concat(new[] { args.Destruction, args.Cancel }).ToArray()), args.SetResult));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) =>
                AddQuestion("prompt \"" + args.Title + "\": " + args.Message + " (answer with the text, or " + args.Cancel + ")",
                    text => args.SetResult(text == args.Cancel ? null : text)));
        }

        /// <summary>
        /// A question of the phone itself (the code scanner); the next answer goes to it.
        /// </summary>
        public Task<string> Ask(string text)
        {
            var result = new TaskCompletionSource<string>();
            AddQuestion(text, result.SetResult);
            return result.Task;
        }

        public void Note(string text)
        {
            lock (_notes)
            {
                _notes.Add(text);
            }
        }

        public Page CurrentPage
        {
            get
            {
                Page main = Application.Current?.MainPage;
                if (main == null)
                {
                    return null;
                }
                if (main.Navigation.ModalStack.Count > 0)
                {
                    return Innermost(main.Navigation.ModalStack.Last());
                }
                return Innermost(main);
            }
        }

        /// <summary>
        /// Runs on the main thread after every command: the page on top gets its platform and size
        /// and, when it changed, its Appearing.
        /// </summary>
        public void Update()
        {
            Page main = Application.Current?.MainPage;
            Page page = CurrentPage;
            if (page == null)
            {
                return;
            }
            Enable(main);
            bool added = EnableTree(page);
            if (page != _shown)
            {
                if (_shown != null)
                {
                    _shown.SendDisappearing();
                }
                _shown = page;
                main.Layout(new Rectangle(0, 0, Width, Height));
                page.Layout(new Rectangle(0, 0, Width, Height));
                page.SendAppearing();
            }
            else if (added)
            {
                page.ForceLayout();
            }
            Appear(page);
        }

        /// <summary>
        /// As a list draws its rows: this screen shows every row, so each row raises ItemAppearing
        /// the first time it is shown.
        /// </summary>
        private void Appear(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            if (element is ListView list)
            {
                var shown = _appeared.GetOrCreateValue(list);
                var items = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                for (int i = 0; i < items.Count && i < list.TemplatedItems.Count; i++)
                {
                    if (items[i] != null && shown.Add(items[i]))
                    {
                        list.SendCellAppearing(list.TemplatedItems[i]);
                    }
                }
                return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
            {
                Appear(child);
            }
        }

        /// <summary>
        /// The current page as numbered lines, then notes and open questions; with details off
        /// only the numbers are laid out (each command numbers the page as it is then).
        /// </summary>
        public string Show(bool details = true)
        {
            var text = new StringBuilder();
            _targets.Clear();
            Page page = CurrentPage;
            if (page == null)
            {
                return "(no page)\n";
            }
            text.Append("== ").Append(page.Title).Append(" (").Append(page.GetType().Name).Append(")\n");
            foreach (ToolbarItem item in page.ToolbarItems)
            {
                Line(text, item, 0, "toolbar \"" + item.Text + "\"");
            }
            Walk(text, page, 0);
            if (!details)
            {
                return null;
            }
            lock (_notes)
            {
                foreach (string note in _notes)
                {
                    text.Append("-- ").Append(note).Append('\n');
                }
                _notes.Clear();
            }
            lock (_questions)
            {
                foreach (var question in _questions)
                {
                    text.Append("!! ").Append(question.Text).Append('\n');
                }
            }
            return text.ToString();
        }

        public string Tap(int number)
        {
            object target = Target(number);
            switch (target)
            {
                case ToolbarItem item:
                    ((IMenuItemController)item).Activate();
                    break;
                case Button button:
                    ((IButtonController)button).SendClicked();
                    break;
                case ImageButton imageButton:
                    ((IButtonController)imageButton).SendClicked();
                    break;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case CheckBox checkBox:
                    checkBox.IsChecked = !checkBox.IsChecked;
                    break;
                case ListRow row:
                    row.List.SelectedItem = row.Item;
                    row.List.NotifyRowTapped(row.Index, row.Cell);
                    break;
                case MapPin pin:
                    pin.Tap();
                    break;
                case SignaturePad.Forms.SignaturePadView pad:
                    double y = 20 + 10 * pad.Strokes.Count;
                    pad.Strokes.Add(new[] { new Point(20, y), new Point(120, y + 5) });
                    break;
                case View view when Tappable(view) != null:
                    Tappable(view).SendTapped(view);
                    break;
                default:
                    return "nothing to tap at " + number;
            }
            return null;
        }

        /// <summary>
        /// A long press: a tree row (or a view in it) raises the tree's ItemHolding.
        /// </summary>
        public string Hold(int number)
        {
            var target = Target(number) as Element;
            for (var element = target; element != null; element = element.Parent)
            {
                if (element is Syncfusion.XForms.TreeView.SfTreeView tree && tree.RaiseItemHolding(target))
                {
                    return null;
                }
            }
            return "nothing to hold at " + number;
        }

        public string Type(int number, string text)
        {
            switch (Target(number))
            {
                case Entry entry:
                    entry.Text = text;
                    ((IEntryController)entry).SendCompleted();
                    break;
                case Editor editor:
                    editor.Text = text;
                    break;
                case SearchBar searchBar:
                    searchBar.Text = text;
                    ((ISearchBarController)searchBar).OnSearchButtonPressed();
                    break;
                case DatePicker datePicker:
                    datePicker.Date = DateTime.Parse(text, CultureInfo.InvariantCulture);
                    break;
                case TimePicker timePicker:
                    timePicker.Time = TimeSpan.Parse(text, CultureInfo.InvariantCulture);
                    break;
                case Slider slider:
                    slider.Value = double.Parse(text, CultureInfo.InvariantCulture);
                    break;
                case Stepper stepper:
                    stepper.Value = double.Parse(text, CultureInfo.InvariantCulture);
                    break;
                case NorsaLix.BaseKit.Views.HybridWebViewer hybrid:
                    // The hybrid page's script hands the text to the app.
                    hybrid.InvokeAction(text);
                    break;
                default:
                    return "nothing to type into at " + number;
            }
            return null;
        }

        public string Pick(int number, string item)
        {
            if (Target(number) is Picker picker)
            {
                var items = Items(picker);
                int index = items.FindIndex(candidate => string.Equals(candidate, item, StringComparison.OrdinalIgnoreCase));
                if (index < 0)
                {
                    return "no item \"" + item + "\" at " + number;
                }
                picker.SelectedIndex = index;
                return null;
            }
            return Type(number, item);
        }

        public string Back()
        {
            Page main = Application.Current.MainPage;
            if (main.Navigation.ModalStack.Count > 0)
            {
                main.Navigation.PopModalAsync();
            }
            else if (!CurrentPage.SendBackButtonPressed() && main is NavigationPage navigation && navigation.StackDepth > 1)
            {
                navigation.PopAsync();
            }
            return null;
        }

        public string Answer(string text)
        {
            Question question;
            lock (_questions)
            {
                if (_questions.Count == 0)
                {
                    return "nothing to answer";
                }
                question = _questions[0];
                _questions.RemoveAt(0);
            }
            question.Answer(text);
            return null;
        }

        private void AddQuestion(string text, Action<string> answer)
        {
            lock (_questions)
            {
                _questions.Add(new Question { Text = text, Answer = answer });
            }
        }

        private object Target(int number)
        {
            Show(false);
            return number >= 1 && number <= _targets.Count ? _targets[number - 1] : null;
        }

        private static Page Innermost(Page page)
        {
            while (true)
            {
                switch (page)
                {
                    case NavigationPage navigation when navigation.CurrentPage != null:
                        page = navigation.CurrentPage;
                        break;
                    case FlyoutPage flyout when flyout.Detail != null:
                        page = flyout.Detail;
                        break;
                    case TabbedPage tabbed when tabbed.CurrentPage != null:
                        page = tabbed.CurrentPage;
                        break;
                    default:
                        return page;
                }
            }
        }

        private static void Enable(VisualElement element)
        {
            if (element != null && !element.IsPlatformEnabled)
            {
                element.IsPlatformEnabled = true;
            }
        }

        /// <summary>
        /// As the renderers do for each view they draw: Forms lays out only platform-enabled views.
        /// </summary>
        private static bool EnableTree(Element element)
        {
            bool added = element is VisualElement visual && !visual.IsPlatformEnabled;
            Enable(element as VisualElement);
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
            {
                added |= EnableTree(child);
            }
            return added;
        }

        private void Line(StringBuilder text, object target, int depth, string description)
        {
            _targets.Add(target);
            text.Append(new string(' ', Math.Min(depth, 12))).Append(_targets.Count).Append(' ').Append(description).Append('\n');
        }

        private void Walk(StringBuilder text, Element element, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            string description = Describe(element);
            if (description != null)
            {
                Line(text, element, depth, description);
            }
            if (element is ListView list)
            {
                WalkRows(text, list, depth + 1);
                return;
            }
            if (element is Xamarin.Forms.Maps.Map map)
            {
                WalkPins(text, map, depth + 1);
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
            {
                Walk(text, child, depth + 1);
            }
        }

        private void WalkRows(StringBuilder text, ListView list, int depth)
        {
            var items = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            for (int i = 0; i < items.Count; i++)
            {
                Cell cell = list.TemplatedItems.Count > i ? list.TemplatedItems[i] : null;
                string label = cell is TextCell textCell ? textCell.Text + " " + textCell.Detail : Convert.ToString(items[i], CultureInfo.InvariantCulture);
                Line(text, new ListRow { List = list, Item = items[i], Index = i, Cell = cell }, depth, "row \"" + label.Trim() + "\"" + (list.SelectedItem == items[i] ? " (selected)" : ""));
                if (cell is ViewCell viewCell && viewCell.View != null)
                {
                    Walk(text, viewCell.View, depth + 1);
                }
            }
        }

        // A map as its pins and routes: tapping a pin is the marker click, tapping its "info" line
        // the click on its info window (the long press of the popup).
        private void WalkPins(StringBuilder text, Xamarin.Forms.Maps.Map map, int depth)
        {
            if (map is NorsaLix.BaseKit.Views.EnhancedMap enhanced)
            {
                foreach (var poi in enhanced.POIs ?? new List<NorsaLix.BaseKit.DTOs.MapPOI>())
                {
                    Line(text, new MapPin { Tap = () => enhanced.OnMarkerClickedFunc?.Invoke(poi) }, depth, "pin \"" + poi.Name + "\" " + Coordinates(poi.Latitude, poi.Longitude) + " " + poi.Details?.Replace('\n', ' ') + " (tap)");
                    Line(text, new MapPin { Tap = () => enhanced.OnClickPopUp(poi) }, depth + 1, "info \"" + poi.Name + "\" (tap)");
                }
                foreach (var route in enhanced.Routes ?? new List<NorsaLix.BaseKit.DTOs.MapRoute>())
                {
                    text.Append(new string(' ', Math.Min(depth, 12))).Append("route ").Append(route.Id).Append(": ").Append(route.Points?.Count ?? 0).Append(" points ").Append(route.Color).Append('\n');
                }
            }
            else if (map is NorsaLix.BaseKit.Views.EnhancedMapReportingBase reporting)
            {
                foreach (var poi in reporting.POIs.Values.ToList())
                {
                    Line(text, new MapPin { Tap = () => reporting.OnClickPopUp(poi) }, depth, "pin \"" + (poi.Title ?? poi.DeviceName) + "\" " + Coordinates(poi.Latitude, poi.Longitude) + " " + PinColor(poi) + " " + poi.Details?.Replace('\n', ' ') + " (tap)");
                }
                foreach (var route in reporting.Routes ?? new List<NorsaLix.BaseKit.DTOs.Reporting.TripRendererDTO>())
                {
                    text.Append(new string(' ', Math.Min(depth, 12))).Append("route ").Append(route.TripId).Append(": ").Append(route.Points?.Count ?? 0).Append(" points ").Append(route.Color).Append('\n');
                }
            }
        }

        // A reporting pin's colour as the platform's map renderer draws it once device status is
        // known: the status colour while the device is ONLINE, otherwise the offline colour (red if
        // none).
        private static string PinColor(NorsaLix.BaseKit.DTOs.Reporting.MapReportingPOI poi)
        {
            if (poi.StatusFeatureList.Count == 0 && string.IsNullOrEmpty(poi.PinOfflineColor))
            {
                return poi.MarkerColor;
            }
            var status = poi.StatusFeatureList.SingleOrDefault(x => x.DeviceUid == poi.Id);
            return status != null && status.DeviceStatus == "ONLINE" && !string.IsNullOrEmpty(poi.StatusFeatureList.First().PinColor)
                ? poi.StatusFeatureList.First().PinColor
                : string.IsNullOrEmpty(poi.PinOfflineColor) ? "#FF0000" : poi.PinOfflineColor;
        }

        private static string Coordinates(double latitude, double longitude)
        {
            return latitude.ToString("0.###", CultureInfo.InvariantCulture) + "," + longitude.ToString("0.###", CultureInfo.InvariantCulture);
        }

        private static string Describe(Element element)
        {
            switch (element)
            {
                case Label label:
                    string labelText = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(span => span.Text)) : label.Text;
                    return string.IsNullOrWhiteSpace(labelText) ? null : "label \"" + labelText + "\"" + TapHint(label);
                case Entry entry:
                    return "entry \"" + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text) + "\"" + Placeholder(entry.Placeholder) + Disabled(entry);
                case Editor editor:
                    return "editor \"" + editor.Text + "\"" + Placeholder(editor.Placeholder) + Disabled(editor);
                case SearchBar searchBar:
                    return "search \"" + searchBar.Text + "\"" + Placeholder(searchBar.Placeholder);
                case Button button:
                    return "button \"" + button.Text + "\"" + Disabled(button);
                case ImageButton imageButton:
                    return "image button " + Source(imageButton.Source) + Disabled(imageButton);
                case Switch toggle:
                    return "switch " + (toggle.IsToggled ? "on" : "off") + Disabled(toggle);
                case CheckBox checkBox:
                    return "checkbox " + (checkBox.IsChecked ? "[x]" : "[ ]") + Disabled(checkBox);
                case Picker picker:
                    return "picker \"" + picker.Title + "\" = \"" + (picker.SelectedIndex >= 0 ? Items(picker)[picker.SelectedIndex] : "") + "\" of " + string.Join(" | ", Items(picker)) + Disabled(picker);
                case DatePicker datePicker:
                    return "date " + datePicker.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case TimePicker timePicker:
                    return "time " + timePicker.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture);
                case Slider slider:
                    return "slider " + slider.Value.ToString(CultureInfo.InvariantCulture);
                case Stepper stepper:
                    return "stepper " + stepper.Value.ToString(CultureInfo.InvariantCulture);
                case Image image:
                    return "image " + Source(image.Source) + TapHint(image);
                case WebView webView:
                    return "web " + (webView.Source is UrlWebViewSource url ? url.Url : webView.Source is HtmlWebViewSource html ? "html: " + html.Html : "");
                case NorsaLix.BaseKit.Views.HybridWebViewer hybrid:
                    return "hybrid web " + hybrid.Uri;
                case SignaturePad.Forms.SignaturePadView pad:
                    return "signature pad, " + pad.Strokes.Count + " strokes (tap draws one)";
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? "busy" : null;
                case NorsaLix.BaseKit.Views.MapSnapshotView snapshot:
                    return "map snapshot " + snapshot.SnapshotStoreKey;
                case ListView list:
                    return "list";
                case Xamarin.Forms.Maps.Map map:
                    var you = map.IsShowingUser ? XLabs.Ioc.Resolver.Resolve<XLabs.Platform.Services.GeoLocation.IGeolocator>()?.GetPositionAsync(0).Result : null;
                    return "map" + (map.VisibleRegion == null ? "" : " at " + Coordinates(map.VisibleRegion.Center.Latitude, map.VisibleRegion.Center.Longitude)) + (you == null ? "" : " you at " + Coordinates(you.Latitude, you.Longitude));
                case BoxView box when box.Parent is ContentView sized:
                    // A separator, with the size the app asked for (this host lays out no native views).
                    return "separator " + Math.Round(sized.WidthRequest) + "x" + Math.Round(sized.HeightRequest);
                case View view when Tappable(view) != null:
                    return "tile" + TapHint(view);
                default:
                    return null;
            }
        }

        private static TapGestureRecognizer Tappable(View view)
        {
            return view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
        }

        private static string TapHint(View view)
        {
            return Tappable(view) != null ? " (tap)" : string.Empty;
        }

        private static string Disabled(VisualElement element)
        {
            return element.IsEnabled ? string.Empty : " (disabled)";
        }

        private static string Placeholder(string placeholder)
        {
            return string.IsNullOrEmpty(placeholder) ? string.Empty : " (" + placeholder + ")";
        }

        private static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case null:
                    return "(none)";
                default:
                    return "(" + source.GetType().Name + ")";
            }
        }

        private static List<string> Items(Picker picker)
        {
            if (picker.ItemsSource == null)
            {
                return picker.Items.ToList();
            }
            var items = new List<string>();
            foreach (object item in picker.ItemsSource)
            {
                items.Add(picker.ItemDisplayBinding == null ? Convert.ToString(item, CultureInfo.InvariantCulture) : picker.ItemDisplayBinding is Binding binding ? Convert.ToString(item.GetType().GetProperty(binding.Path)?.GetValue(item), CultureInfo.InvariantCulture) : Convert.ToString(item, CultureInfo.InvariantCulture));
            }
            return items;
        }

        private static string Buttons(params string[] buttons)
        {
            return string.Concat(buttons.Where(button => button != null).Select(button => " [" + button + "]"));
        }

        private sealed class MapPin
        {
            public Action Tap;
        }

        private sealed class ListRow
        {
            public ListView List;
            public object Item;
            public int Index;
            public Cell Cell;
        }
    }
}
