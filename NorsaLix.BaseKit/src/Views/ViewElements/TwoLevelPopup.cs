/*
 * Builds a two-stage popup menu: a parent popup lists one button per PopupContext, and pressing a
 * button closes the parent and opens a child popup for that entry. The child shows the entry's
 * explanation and, when UserInsertText is set, a text entry. OK hands the typed text, or null, to
 * the entry's callback, and Cancel reopens the parent. The parent is created once in the
 * constructor, while a new child is built on every button press. Callers pass the contexts to the
 * constructor and then call ShowActionPopup.
 */
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.PopupLayout;
using System;
using System.Collections.Generic;
using NorsaLix.BaseKit.Language;
using Xamarin.Forms;


namespace NorsaLix.BaseKit.Views.ViewElements
{
    public class TwoLevelPopup
    {
        #region GRID SETTINGS POPUP

        private readonly Color TextColor = Color.Black;
        private readonly Color BackgroundColor = Color.White;

        /// <summary>
        /// Describes one menu entry: the parent button caption, the child's header, explanation and
        /// placeholder, whether a text entry is shown, and the callback run on OK.
        /// </summary>
        public class PopupContext
        {
            public Func<string, bool> Callback { get; set; }
            public string ButtonText { get; set; }
            public string TitleText { get; set; }
            public string LongExplanationText { get; set; }
            public string PlaceholderText { get; set; }
            public bool UserInsertText { get; set; }

            /// <summary>
            /// Each overload forwards to Init, filling what it omits with empty strings. The text
            /// entry is shown unless a bool overload passes false.
            /// </summary>
            public PopupContext(Func<string, bool> callback, string buttonTxt, string titleTxt)
            {
                this.Init(callback, buttonTxt, titleTxt, string.Empty, string.Empty, true);
            }
            public PopupContext(Func<string, bool> callback, string buttonTxt, string titleTxt, bool showUserInput)
            {
                this.Init(callback, buttonTxt, titleTxt, string.Empty, string.Empty, showUserInput);
            }
            public PopupContext(Func<string, bool> callback, string buttonTxt, string titleTxt, string longTxt)
            {
                this.Init(callback, buttonTxt, titleTxt, longTxt, string.Empty, true);
            }
            public PopupContext(Func<string, bool> callback, string buttonTxt, string titleTxt, string longTxt, bool showUserInput)
            {
                this.Init(callback, buttonTxt, titleTxt, longTxt, string.Empty, showUserInput);
            }
            public PopupContext(Func<string, bool> callback, string buttonTxt, string titleTxt, string longTxt, string placeholderTxt)
            {
                this.Init(callback, buttonTxt, titleTxt, longTxt, placeholderTxt, true);
            }

            private void Init(Func<string, bool> callback, string buttonTxt, string titleTxt, string longTxt, string placeholderTxt, bool showUserInput)
            {
                this.Callback = callback;
                this.ButtonText = buttonTxt;
                this.TitleText = titleTxt;
                this.LongExplanationText = longTxt;
                this.PlaceholderText = placeholderTxt;
                this.UserInsertText = showUserInput;
            }
        }
        
        #endregion

        // PARENT POPUP
        private readonly List<PopupContext> PopupContextList;
        /// <summary>
        /// The parent popup holding the buttons is built once and reused by ShowActionPopup and as
        /// the target of each child's Cancel.
        /// </summary>
        SfPopupLayout ActionSelectionPopup;

        #region SETTINGS POPUP METHODS
        public TwoLevelPopup(List<PopupContext> popupCallbacks)
        {
            this.PopupContextList = popupCallbacks;
            InitActionPopup();
        }

        public TwoLevelPopup(List<PopupContext> popupCallbacks, Color textColor, Color backgroundColor)
        {
            this.PopupContextList = popupCallbacks;
            this.TextColor = textColor;
            this.BackgroundColor = backgroundColor;
            InitActionPopup();
        }

        /// <summary>
        /// The template builds the button list when the content is created. The accept button
        /// carries the localized CLOSE caption, and the height follows the number of buttons.
        /// </summary>
        private void InitActionPopup()
        {
            this.ActionSelectionPopup = new SfPopupLayout();
            this.ActionSelectionPopup.PopupView.ContentTemplate = new DataTemplate(() =>
            {
                return GetSettingsPopupLayout();
            });

            this.ActionSelectionPopup.PopupView.AcceptButtonText = Language.Language.Instance.GetText("CLOSE", "", null, false);

            this.ActionSelectionPopup.PopupView.AutoSizeMode = AutoSizeMode.Height;
        }

        /// <summary>
        /// Builds one button per context in list order; an empty list gives an empty stack.
        /// </summary>
        private Layout GetSettingsPopupLayout()
        {
            StackLayout ChildLayout = new StackLayout();
            Color actualTextColor = this.TextColor;
            Color actualBackgroundColor = this.BackgroundColor;

            if (this.BackgroundColor.A == 0 && Device.RuntimePlatform == Device.Android)
            {
                actualBackgroundColor = this.BackgroundColor;
            }

            foreach (var item in this.PopupContextList)
            {
                // The border is the text colour lightened by 0.5 luminosity, so black text gets a
                // mid-grey border.
                SfButton btn = new SfButton
                {
                    Text = item.ButtonText,
                    Margin = new Thickness(25, 5, 25, 5),
                    Padding = new Thickness(3),
                    TextColor = actualTextColor,
                    CornerRadius = new Thickness(3),
                    HasShadow = true,
                    BorderWidth = 1,
                    BorderColor = actualTextColor.AddLuminosity(0.5),
                    BackgroundColor = actualBackgroundColor
                };

                // Each handler captures its own loop item, so every button opens the child popup
                // for its own context.
                btn.Clicked += (object sender, EventArgs args) =>
                {
                    CreateActionPopup(item);
                };

                ChildLayout.Children.Add(btn);
            }

            return ChildLayout;
        }

        /// <summary>
        /// GetChildPopup supplies the content grid and a reader for the typed text. OK runs
        /// PopupAcceptCommand with that reader, and Cancel runs PopupCancelCommand on the parent.
        /// </summary>
        private void CreateActionPopup(PopupContext context)
        {
            Func<string> GetPopupText = null;

            // GetPopupText must be filled before the accept command is built, because the command
            // keeps the delegate and calls it only when OK is pressed.
            Layout ChildPopupLauyout = this.GetChildPopup(out GetPopupText, context);

            var message = context.TitleText;
            var Command = new PopupAcceptCommand(GetPopupText, context);

            SfPopupLayout ToggleSelectionPopup = new SfPopupLayout
            {
                PopupView =
                        {
                            AcceptCommand = Command,
                            HeaderTitle = message,
                            ContentTemplate = new DataTemplate(() =>
                            {
                                return ChildPopupLauyout;
                            }),
                            DeclineCommand = new PopupCancelCommand(this.ActionSelectionPopup),
                            AcceptButtonText = Language.Language.Instance.GetText("OK", "", null, false),
                            DeclineButtonText = Language.Language.Instance.GetText("CANCEL", "", null, false),
                            AutoSizeMode = AutoSizeMode.Height,
                            AppearanceMode = AppearanceMode.TwoButton
                        }
            };

            //CLOSE THE PARENT POPUP
            this.ActionSelectionPopup.IsOpen = false;
            // StaysOpen keeps the child from closing on a tap outside it, so the user has to
            // choose OK or Cancel.
            ToggleSelectionPopup.StaysOpen = true;
            ToggleSelectionPopup.IsOpen = true;
            ToggleSelectionPopup.Show(false);

            ToggleSelectionPopup.Closing += (object sender, Syncfusion.XForms.Core.CancelEventArgs args) =>
            {
            };

        }

        public void ShowActionPopup()
        {
            this.ShowActionPopup(Language.Language.Instance.GetText("SETTINGS_TITLE", "", null, false));
        }

        /// <summary>
        /// The header is set on every call, so the same parent can be shown under different titles.
        /// </summary>
        public void ShowActionPopup(string headerText)
        {
            this.ActionSelectionPopup.StaysOpen = true;
            this.ActionSelectionPopup.IsOpen = true;
            this.ActionSelectionPopup.PopupView.HeaderTitle = headerText;
            this.ActionSelectionPopup.Show(false);
        }

        /// <summary>
        /// The explanation label goes in row 0. When UserInsertText is set, an empty Entry goes in
        /// row 1. getPopupText is assigned on both branches, as an out parameter requires.
        /// </summary>
        private Layout GetChildPopup(out Func<string> getPopupText, PopupContext context)
        {
            Grid grid = new Grid();

            Label longTxtLbl = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                TextColor = this.TextColor,
                Text = context.LongExplanationText,
                Margin = new Thickness(5, 5, 5, 5)
            };
            grid.Children.Add(longTxtLbl, 0, 0);

            if (context.UserInsertText)
            {
                Entry groupEntry = new Entry
                {
                    Text = string.Empty,
                    Placeholder = context.PlaceholderText,
                    TextColor = this.TextColor,
                    PlaceholderColor = this.TextColor.AddLuminosity(0.5),
                    Margin = new Thickness(5, 5, 5, 5)
                };

                grid.Children.Add(groupEntry, 0, 1);
                // The lambda captures the Entry itself, so it returns whatever has been typed at
                // the moment OK is pressed.
                getPopupText = () => { return groupEntry.Text; };
            }
            else
            {
                // Without an entry the reader yields an empty string, though PopupAcceptCommand
                // does not call it in that case.
                getPopupText = () => { return string.Empty; };
            }

            return grid;
        }

        /// <summary>
        /// The accept action for a child popup. CanExecute always returns true, so OK is never
        /// disabled.
        /// </summary>
        class PopupAcceptCommand : System.Windows.Input.ICommand
        {

            Func<string> GetPopupText;
            PopupContext Context;

            public event EventHandler CanExecuteChanged;

            public PopupAcceptCommand(Func<string> getPopupText, PopupContext context)
            {
                GetPopupText = getPopupText;
                Context = context;
            }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
            {
                // With no text entry, the callback receives null rather than an empty string.
                if (!Context.UserInsertText)
                {
                    Context.Callback.Invoke(null);
                }
                else
                {
                    Context.Callback.Invoke(GetPopupText());
                }
            }
        }

        /// <summary>
        /// The cancel action reopens the parent that CreateActionPopup closed, returning the user
        /// to the menu.
        /// </summary>
        class PopupCancelCommand : System.Windows.Input.ICommand
        {
            SfPopupLayout ParentPopup;

            public event EventHandler CanExecuteChanged;

            public PopupCancelCommand(SfPopupLayout parentPopup)
            {
                ParentPopup = parentPopup;
            }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
            {
                ParentPopup.IsOpen = true;
            }
        }
        #endregion
    }
}
