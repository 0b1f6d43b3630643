/*
 * Builds a ButtonView from a ButtonContainer, passing it the container and the navigation function
 * unchanged; all button behavior lives in ButtonView.
 */
using System;
using NorsaLix.BaseKit.Elements;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.Builders
{
    class ButtonContainerViewBuilder : ViewBuilder<ButtonContainer>
    {
        private Func<string, System.Threading.Tasks.Task> NavigationFunc { get; set; }

        public ButtonContainerViewBuilder(ButtonContainer container, Func<string, System.Threading.Tasks.Task> navigationFunc) : base(container)
        {
            this.NavigationFunc = navigationFunc;
        }

        public override View Build()
        {
            return new ButtonView(this.Container, this.NavigationFunc);
        }
    }
}
