/*
 * Holds form elements, added as a list, plus a settable Reset flag.
 */
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Views
{
    public interface IFormWrapper
    {
        void AddFormElements(List<IFormElement> formElements);

        bool Reset { get; set; }

        List<IFormElement> FormElements { get; }
    }
}
