/*
 * Turns one ViewContainer into a Xamarin.Forms view, or returns null when the container is
 * invisible or its factory yields nothing. It first fills the container's background color, text
 * color and font from the container itself, then the parent, then defaults. It then picks a
 * factory by ContainerType from the registration office, records the view by container id in the
 * params' data, live-data and lifecycle tables, and attaches it to the calling page when it is
 * app-state aware. Finally it sizes and colors the view and may wrap it with a background image.
 */
using System;
using System.Collections.Generic;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Reporting;
using NorsaLix.BaseKit.Views;
using NorsaLix.BaseKit.Language;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using NorsaLix.BaseKit.Infrastructure.Messaging;
using NorsaLix.BaseKit.Logging;
using NorsaLix.BaseKit.Utils.Tools;
using Size = NorsaLix.BaseKit.Elements.Size;

namespace NorsaLix.BaseKit.Views.Builders
{
    public class AbstractContainerViewBuilder : ContainerViewBuilder<ViewContainer>
    {
        private AbstractContainerViewBuilderParams AbstractParams { get; set; }

        public AbstractContainerViewBuilder(AbstractContainerViewBuilderParams builderParams):base(builderParams)
        {
            // Cast with as, so AbstractParams is null when Params is another type; later members
            // dereference it without checks.
            this.AbstractParams = this.Params as AbstractContainerViewBuilderParams;
        }

        public override View Build()
        {
            // Invisible containers stop here, before any message, style change or registration
            // happens.
            if (!this.Container.IsVisible)
            {
                return null;
            }

            View view = null;

            if (!string.IsNullOrEmpty(this.Container.Title))
            {
                // Only a non-empty title is broadcast; an empty one leaves any earlier title in
                // place.
                MessagingCenter.Send(new TitleMessage { Data = this.Container.Title }, "title");
            }

            // Styling runs before the factory call so the factory sees the resolved colors and
            // font.
            this.SetStyle(this.Container);

            try
            {
                // An unregistered type does not throw: it yields a label with the localized text
                // followed by the type name.
                if (ComponentRegistrationOffice.Office.ViewExecutions.ContainsKey(this.Container.ContainerType))
                {
                    view = ComponentRegistrationOffice.Office.ViewExecutions[this.Container.ContainerType](this.AbstractParams, this.Container);
                }
                else
                {
                    view = new Label { Text = Language.Language.Instance.GetText("CONTAINER_TYPE_NOT_SUPPORTED") + this.Container.ContainerType.ToString() };
                }

                if (view == null)
                {
                    // A factory may return null; this skips registration, sizing and coloring
                    // entirely.
                    return null;
                }

                // A report view marks the page scrollable only when IsScrollable is set, while a
                // grid always does.
                if (view is ReportView<string>)
                {
                    if ((view as ReportView<string>).IsScrollable)
                    {
                        this.AbstractParams.CallingPage.HasScrollableElement = true;
                    }
                }
                else if (view is GridView)
                {
                    this.AbstractParams.CallingPage.HasScrollableElement = true;
                }
            }
            catch (Exception e)
            {
                // Any exception from the factory or the checks above becomes an error label
                // showing type, id and stack trace, so building continues. The error is sent to
                // App Center Crashes with app state for this app and container id.
                view = new Label { Text = String.Format(Language.Language.Instance.GetText("PROBLEM_CREATING_VIEW"), this.Container.ContainerType, this.Container.Id, e.StackTrace) };
                ApplicationData applicationData = new ApplicationData();
                applicationData.Load();

                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties.Add("company-key", applicationData.Credentials.CompanyKey);
                properties.Add("user", applicationData.Credentials.UserName);
                properties.Add("app-id", this.AbstractParams.LandaRialication.Id);
                properties.Add("container-id", this.Container.Id);

                Crashes.TrackError(e, LoggingInformations.Instance.GetAppStateInformations(this.AbstractParams.LandaRialication.Id, this.Container.Id));
            }

            var dataAware = view as IDataAware;

            if (dataAware != null)
            {
                // The indexer overwrites an earlier view with the same container id instead of
                // throwing; one view can appear in several of these tables.
                this.Params.DataAwareViews[this.Container.Id] = dataAware;
            }

            var liveDataAware = view as ILiveDataAware;

            if (liveDataAware != null)
            {
                this.Params.LiveDataAwareViews[this.Container.Id] = liveDataAware;
            }

            var lifecycle = view as IViewLifecycle;

            if (lifecycle != null)
            {
                this.Params.LifecycleViews[this.Container.Id] = lifecycle;
            }

            if (Params.CallingPage != null && view != null && view is IAppStateAware)
            {
                this.Params.CallingPage.Attach(view as IAppStateAware);
            }

            //Absolutes Maß umrechnen
            Size size = new Size(Container.Size);

            // Sizes are scaled by the parent only when a grandparent exists. For example, a parent
            // width of 0.5 and a container width of 0.4 give 0.2; a top-level or first-level
            // container keeps its own size.
            if (this.AbstractParams.ParentContainer != null && this.AbstractParams.ParentContainer.ParentContainer != null)
            {
                size.Width = this.AbstractParams.ParentContainer.Size.Width * size.Width;
                size.Height = this.AbstractParams.ParentContainer.Size.Height * size.Height;
            }

            var calcSize = UITools.CalculateAbsoluteSize(size, true);

            view.WidthRequest = calcSize.Width;
            view.HeightRequest = calcSize.Height;

            if (!string.IsNullOrWhiteSpace(this.Container.BackgroundColor))
            {
                // The configured color string is parsed as hex and overrides any background the
                // factory set.
                view.BackgroundColor = Color.FromHex(this.Container.BackgroundColor);
            }

            if (!string.IsNullOrWhiteSpace(this.Container.BackgroundPictureInfo.Url))
            {
                // The wrapper is returned, but the tables above still hold the inner view.
                return new BackgroundImageViewBuilder(view, this.Container.BackgroundPictureInfo).Build();
            }

            return view;
        }

        /// <summary>
        /// This changes the container itself: each style value is resolved as own value, else
        /// parent value, else default. A font has no default and may stay null.
        /// </summary>
        private void SetStyle(ViewContainer container)
        {
            var backGroundColor = this.GetBackgroundColor();

            container.BackgroundColor = backGroundColor;

            //schriftfarbe
            var textColor = DefaultColors.DefaultText;
            if (!string.IsNullOrWhiteSpace(container.TextColor))
            {
                textColor = container.TextColor;
            }
            else if (this.AbstractParams.ParentContainer != null)
            {
                textColor = this.AbstractParams.ParentContainer.TextColor;
            }

            container.TextColor = textColor;

            //schriftart - von vater übernehmen
            string fontFamily = null;
            if (!string.IsNullOrWhiteSpace(container.FontFamily))
            {
                fontFamily = container.FontFamily;
            }
            else if (this.AbstractParams.ParentContainer != null)
            {
                fontFamily = this.AbstractParams.ParentContainer.FontFamily;
            }

            container.FontFamily = fontFamily;
        }

        private string GetBackgroundColor()
        {
            // An IBackgroundColorAware container that declines default handling keeps its own
            // color, even when it is empty.
            if(this.Container is IBackgroundColorAware && !(this.Container as IBackgroundColorAware).UseDefaultHandling())
            {
                return this.Container.BackgroundColor;
            }

            return this.GetDefaultBackgroundColor();
        }

        private string GetDefaultBackgroundColor()
        {
            //hintergrund
            var backgroundColor = DefaultColors.DefaultBackground;
            // Example: an empty color on a child whose parent has a color takes the parent's
            // color; with no parent it gets DefaultColors.DefaultBackground.
            if (!string.IsNullOrWhiteSpace(this.Container.BackgroundColor))
            {
                backgroundColor = this.Container.BackgroundColor;
            }
            else if (this.AbstractParams.ParentContainer != null)
            {
                backgroundColor = this.AbstractParams.ParentContainer.BackgroundColor;
            }

            return backgroundColor;
        }
    }
}
