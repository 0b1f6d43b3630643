/*
 * Plain data for one accordion section: a key, a display name and its entries keyed by string.
 */
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Views.Accordion
{
    public class AccordionSection
    {
        public string Key { get; set; }

        public string Name { get; set; }

        public Dictionary<string, AccordionElement> Elements { get; set; }
    }
}
