/*
 * Builds a form by first building the container as an ordinary base container, then wiring its
 * parts together. It walks the resulting stack tree once to collect form elements and once to
 * collect form wrappers, and hands every wrapper the full element list plus the container's Reset.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using NorsaLix.BaseKit.Elements;

namespace NorsaLix.BaseKit.Views.Builders
{
	internal class FormContainerViewBuilder : ContainerViewBuilder<FormContainer>
	{
		public FormContainerViewBuilder(ContainerViewBuilderParams<FormContainer> builderParams) : base(builderParams)
		{
		}

		public override View Build()
		{
			// The built view must be a StackLayout; any other view type throws
			// InvalidCastException here, while null passes through to the check below.
			var view = (StackLayout)new BaseContainerViewBuilder(new ContainerViewBuilderParams<BaseContainer>()
			{
				Container = Container,
                CallingPage = Params.CallingPage,
                DataAwareViews = Params.DataAwareViews,
                LiveDataAwareViews = Params.LiveDataAwareViews,
                DeviceSelection = Params.DeviceSelection,
                NavigationFunc = Params.NavigationFunc,
                LandaRialication = Params.LandaRialication
            }).Build();

			if (view == null)
			{
				return null;
			}

			List<IFormElement> formElements = new List<IFormElement>();
			CollectFormElements(view, ref formElements);

			List<IFormWrapper> validatableViews = new List<IFormWrapper>();
			GetWorkflowViewsFromStacklayout(view, ref validatableViews);

			AttachFormElements(formElements, validatableViews);

			return view;
		}

		void AttachFormElements(List<IFormElement> formElements, List<IFormWrapper> formWrapperList)
		{
			// Every wrapper receives every element of the form, not only those near it; null
			// entries are skipped.
			foreach (var validatableView in formWrapperList)
			{
				if (validatableView != null)
				{
					validatableView.AddFormElements(formElements);
					validatableView.Reset = Container.Reset;
				}
			}
		}

		/// <summary>
		/// Same traversal as CollectFormElements, gathering IFormWrapper views instead.
		/// </summary>
		static void GetWorkflowViewsFromStacklayout(StackLayout layout, ref List<IFormWrapper> workFlowViews)
		{
			foreach (var child in layout.Children)
			{
				var validateableView = child as IFormWrapper;
				if (validateableView != null)
				{
					workFlowViews.Add(validateableView);
					continue;
				}

				StackLayout stackLayout = child as StackLayout;
				if (stackLayout != null)
				{
					GetWorkflowViewsFromStacklayout(stackLayout, ref workFlowViews);
				}
			}
		}


		/// <summary>
		/// Depth-first search through nested StackLayouts only: a match is added and not descended
		/// into, and children of other layout types are never visited, so a form element inside a
		/// Grid is not found.
		/// </summary>
		static void CollectFormElements(StackLayout layout, ref List<IFormElement> formElements)
		{
			foreach (var child in layout.Children)
			{
				var formElement = child as IFormElement;
				if (formElement != null)
				{
					formElements.Add(formElement);
					continue;
				}

				StackLayout stackLayout = child as StackLayout;
				if (stackLayout != null)
				{
					CollectFormElements(stackLayout, ref formElements);
				}
			}
		}
	}
}
