/*
 * Template that builds the view for one accordion element.
 */
using Xamarin.Forms;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Elements;

namespace NorsaLix.BaseKit.Views.Accordion
{
    public interface IAccordionTemplate
    {
        AccordionElementView CreateView(AccordionElement element);
    }
}
