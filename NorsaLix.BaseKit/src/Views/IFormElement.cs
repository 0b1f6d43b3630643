using System.Threading.Tasks;

namespace NorsaLix.BaseKit.Views
{
    public interface IFormElement
    {
        string GetFormKey();

        string GetFormValue();

        void ResetFormValue();

        /// <summary>
        /// Validation is asynchronous, unlike reading the key and value.
        /// </summary>
        Task<bool> IsInputValid();

        string GetValidationErrorMessage();

        /// <summary>
        /// For handling special reasons, e.g. saving the taken images
        /// </summary>
        Task SpecialFormHandling();

    /// <summary>
    /// Identifies the element's container, which is separate from its form key.
    /// </summary>
    string GetContainerId();
    }
}
