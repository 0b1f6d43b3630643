/*
 * Builds a text entry input whose text is passed through the subclass's ValidateInput and then
 * persisted with SaveToKeyValueStore when the user completes the entry, leaves the field, or
 * (optionally) types. CreateEntry builds the shared Entry property from the container's styling
 * and initial value. OnCreateUIStructure then either returns that entry alone or, when scanning is
 * allowed and enabled, puts it beside a 64-unit scan button in a horizontal layout. Scan results
 * go through the same validate-then-save path. GetFormValue and ResetFormValue work through Entry,
 * so OnCreateUIStructure must have run before they are called.
 */
using System;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Views.Builders;
using Xamarin.Forms;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Views
{
    public abstract class AbstractInputEntryView<T> : AbstractInputView<T>
    {
        /// <summary>
        /// Resolves the scanner service from the XLabs container on first use and caches it, so a
        /// view that never scans never resolves it.
        /// </summary>
        private ICodeScannerService CodeScannerService
        {
            get
            {
                if (codeScannerService == null)
                {
                    codeScannerService = Resolver.Resolve<ICodeScannerService>();
                }
                return codeScannerService;
            }
        }
        private ICodeScannerService codeScannerService;

        protected abstract Keyboard Keyboard { get; }
        protected abstract bool IsValidatedOnChange { get; }
        protected EnhancedEntry Entry { get; set; }

        public AbstractInputEntryView(InputContainer container) : base(container) { }

        protected override View OnCreateUIStructure(InputContainer container)
        {
            // The scanner layout needs both flags to be true; if either is false, the bare entry
            // is returned instead.
            if(container.AllowScanner && container.IsScannerEnabled)
            {
                // CreateEntry has to run before the handlers are attached, because it is what
                // assigns Entry.
                CreateEntry(container);
                Entry.Completed += (sender, args) =>
                {
                    // Assigning Entry.Text here can raise TextChanged, which validates and saves a
                    // second time when IsValidatedOnChange is true.
                    Entry.Text = ValidateInput(Entry.Text);
                    SaveToKeyValueStore();
                };
                Entry.Unfocused += (sender, args) =>
                {
                    Entry.Text = ValidateInput(Entry.Text);
                    SaveToKeyValueStore();
                };
                Elements.Size containerSize = UITools.CalculateAbsoluteSize(container.Size, true);
                // Leaves 64 units for the square scan button. For example, a container 300 units
                // wide gives an entry 236 units wide.
                Entry.WidthRequest = containerSize.Width - 64;
                Entry.HeightRequest = containerSize.Height;

                StackLayout view = new StackLayout() { Orientation = StackOrientation.Horizontal };
                Button buttonButton = new Button();
                buttonButton.WidthRequest = 64;
                buttonButton.HeightRequest = 64;
                buttonButton.Command = new Command(async () => {
                    string scanResult = await CodeScannerService.ScanQRCodeAsync();
                    // A null or empty scan result leaves the text as it was and saves nothing.
                    if (!string.IsNullOrEmpty(scanResult))
                    {
                        Entry.Text = ValidateInput(scanResult);
                        SaveToKeyValueStore();
                    }
                });
                // Wraps the button in a view that shows the embedded qrcode image, scaled with
                // AspectFit.
                View buttonView = new BackgroundImageViewBuilder(buttonButton, "NorsaLix.BaseKit.Resources.qrcode.png", Aspect.AspectFit).Build();

                view.Children.Add(Entry);
                view.Children.Add(buttonView);

                return view;
            }
            else
            {
                CreateEntry(container);
                Entry.Completed += async (sender, args) =>
                {
                    Entry.Text = ValidateInput(Entry.Text);
                    SaveToKeyValueStore();
                };
                Entry.Unfocused += async (sender, args) =>
                {
                    Entry.Text = ValidateInput(Entry.Text);
                    SaveToKeyValueStore();
                };
                return Entry;
            }
        }

        protected abstract string ValidateInput(string value);

        protected void CreateEntry(InputContainer container)
        {
            Color textColor = Color.FromHex(container.TextColor);

            Entry = new EnhancedEntry();
            Entry.IsEnabled = !container.IsReadOnly;
            Entry.Keyboard = Keyboard;
            Entry.TextColor = textColor;
            // The font size is the default size shifted by container.FontSize and never falls
            // below DefaultFonts.MinimumSize, so a large negative offset gives the minimum size.
            Entry.FontSize = Math.Max(DefaultFonts.Size + container.FontSize, DefaultFonts.MinimumSize);
            Entry.Text = GetInitialValue();
            Entry.FontFamily = FontService.GetNative(container.FontFamily);
            // The background colour is set only when one is configured; otherwise the platform
            // default stays.
            if (!string.IsNullOrWhiteSpace(Container.ElementBackgroundColor))
            {
                Entry.BackgroundColor = Color.FromHex(Container.ElementBackgroundColor);
            }

            if (!string.IsNullOrWhiteSpace(container.Placeholder))
            {
                Entry.Placeholder = container.Placeholder;
            }

            // The placeholder uses the text colour's RGB with its alpha scaled by
            // LoginEntryPlaceholderAlpha. For example, opaque text (A = 1) with a factor of 0.5
            // gives a half-transparent placeholder.
            double placeholderAlpha = textColor.A * DefaultColors.LoginEntryPlaceholderAlpha;
            Entry.PlaceholderColor = new Color(textColor.R, textColor.G, textColor.B, placeholderAlpha);
            Entry.VerticalTextAlignment = TextAlignment.Center;

            Entry.TextChanged += (sender, args) =>
            {
                // Empty text skips on-change validation, so clearing the field does not save
                // through this handler.
                if(!string.IsNullOrEmpty(args.NewTextValue) && IsValidatedOnChange)
                {
                    Entry.Text = ValidateInput(args.NewTextValue);
                    SaveToKeyValueStore();
                }
            };

            // Seeds the store with the initial value so the form key holds it even if the user
            // never edits the field. Empty initial text writes nothing.
            if (!string.IsNullOrEmpty(Entry.Text))
            {
                SaveToKeyValueStore();
            }
        }

        /// <summary>
        /// A null value from GetValue gives null rather than an empty string. Otherwise the result
        /// is T's ToString.
        /// </summary>
        public override string GetFormValue()
        {
            T value = GetValue();
            if(value == null)
            {
                return null;
            }
            return value.ToString();
        }
        /// <summary>
        /// Restores Container.DefaultValue directly rather than calling GetInitialValue, and then
        /// overwrites any stored value for the form key.
        /// </summary>
        public override void ResetFormValue()
        {
            Entry.Text = Container.DefaultValue;
            SaveToKeyValueStore();
        }
    }
}
