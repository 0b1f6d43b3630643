/*
 * Wraps one accordion entry's view as a BaseView, keeping the entry data, the view it displays as
 * both Content and ContentView, and an optional selection view.
 */
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.Accordion
{
    public class AccordionElementView : BaseView
    {
        public AccordionElement Element { get; private set; }

        public View ContentView { get; set; }

        public View SelectView { get; set; }

        public AccordionElementView(AccordionElement element, View content, View selectView = null)
        {
            Content = content;
            ContentView = content;
            Element = element;
            this.SelectView = selectView;
        }
    }
}
