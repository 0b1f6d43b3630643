/*
 * Wraps any view as its content. When that view implements IFormElement, the key, value, reset,
 * container id and validation calls are passed on to it. Otherwise the getters return null, the
 * reset does nothing and validation reports false.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
	public class FormElementBackgroundView : BaseView, IFormElement
	{
		private IFormElement FormElement { get; set; }

		public FormElementBackgroundView(View view)
		{
			Content = view;

			// The as cast yields null for views that are not form elements, and that null selects
			// the fallback branch in each method below.
			FormElement = view as IFormElement;
		}

		public string GetFormKey()
		{
			if(FormElement != null)
			{
				return FormElement.GetFormKey();
			}

			return null;
		}

		public string GetFormValue()
		{
			if(FormElement != null)
			{
				return FormElement.GetFormValue();
			}

			return null;
		}

		public void ResetFormValue()
		{
			if(FormElement != null)
			{
				FormElement.ResetFormValue();
			}
		}

		public string GetContainerId()
		{
			if(FormElement != null)
			{
				return FormElement.GetContainerId();
			}

			return null;
		}

		public async Task<bool> IsInputValid()
		{
			// Short-circuits, so the wrapped validation runs only when a form element is present.
			return FormElement != null && await FormElement.IsInputValid();
		}

		public string GetValidationErrorMessage()
		{
			return FormElement?.GetValidationErrorMessage();
		}

        public Task SpecialFormHandling()
        {
            return null;
        }
    }
}
