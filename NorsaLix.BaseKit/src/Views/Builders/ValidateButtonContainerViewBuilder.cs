/*
 * Builds a ValidateButtonView for the container, passing along the navigation function received at
 * construction.
 */
using System;
using Xamarin.Forms;
using NorsaLix.BaseKit.Elements;

namespace NorsaLix.BaseKit.Views.Builders
{
    internal class ValidateButtonContainerViewBuilder : ViewBuilder<ValidateButtonContainer>
    {
        Func<string, System.Threading.Tasks.Task> NavigationFunc { get; set; }

        public ValidateButtonContainerViewBuilder(ValidateButtonContainer container, Func<string, System.Threading.Tasks.Task> navigationFunc) : base(container)
        {
            NavigationFunc = navigationFunc;
        }

        public override View Build()
        {
            var view = new ValidateButtonView(Container, NavigationFunc);
            return view;
        }
    }
}
