/*
 * Scrollable accordion: assigning Sections clears the inner stack and adds one
 * AccordionSectionView per section, each built with the current Template, so Template must be set
 * before Sections. Filter opens every section and then hides either whole sections or single
 * entries whose names don't match the text; ResetFilter makes everything visible again and
 * collapses all sections. OnElementTapped forwards an entry key to the OnElementSelected callback
 * when one is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using NorsaLix.BaseKit.Utils.Tools;
using Xamarin.Forms;
using NorsaLix.BaseKit.Language;

namespace NorsaLix.BaseKit.Views.Accordion
{
    public class AccordionView : ScrollView
    {
        public Action<string> OnElementSelected { get; set; }

        private List<AccordionSection> sections;

        public List<AccordionSection> Sections
        {
            get { return sections; }
            // Rebuilds immediately on every assignment; a null list throws in BuildAccordion's
            // loop.
            set
            {
                sections = value;
                BuildAccordion();
            }
        }

        public IAccordionTemplate Template { get; set; }

        public StackLayout StackLayout = new StackLayout();

        public AccordionView()
        {
            Content = StackLayout;
        }

        private void BuildAccordion()
        {
            StackLayout.Children.Clear();

            foreach (var section in Sections)
            {
                StackLayout.Children.Add(new AccordionSectionView(Template, section));
            }
        }

        public void OnElementTapped(string key)
        {
            OnElementSelected?.Invoke(key);
        }

        /// <summary>
        /// Matches section names when bySection is true, otherwise entry names, leaving the other
        /// level's visibility untouched. filter must not be null, because it is lowercased before
        /// any check.
        /// </summary>
        public void Filter(string filter, bool bySection = false)
        {
            foreach (var view in StackLayout.Children)
            {
                var sectionView = view as AccordionSectionView;
                if (sectionView != null)
                {
                    // Each section is expanded first so that matching entries are actually on
                    // screen.
                    sectionView.Open();

                    if (bySection)
                    {
                        var sectionRemSpecial = StringTools.RemoveSpecialCharacters(filter.ToLower());

                        // Queries of three or more characters after removing special characters
                        // use fuzzy matching and accept a match scoring at least -10; shorter ones
                        // fall back to a case-insensitive substring test.
                        if (!string.IsNullOrEmpty(sectionRemSpecial) && sectionRemSpecial.Length >= 3)
                        {
                            var deviceNameToSearch = StringTools.RemoveSpecialCharacters(sectionView.Section.Name);
                            var result = FuzzySearch.FuzzyMatchScoring(sectionRemSpecial, deviceNameToSearch, out var score);

                            if (result && score >= -10)
                            {
                                sectionView.IsVisible = true;
                            }
                            else
                            {
                                sectionView.IsVisible = false;
                            }
                            continue;
                        }
                        // Substring path: an empty filter is contained in every name, so
                        // everything stays visible; for example "ab" keeps a section named
                        // "Tablets" visible.
                        if (!sectionView.Section.Name.ToLower().Contains(filter.ToLower()))
                        {
                            sectionView.IsVisible = false;
                        }
                        else
                        {
                            sectionView.IsVisible = true;
                        }
                    }
                    else
                    {
                        // Entries are filtered within their own section and the section's
                        // visibility is not changed, so a section with no matching entries still
                        // shows its header if it was visible.
                        foreach (var element in sectionView.Views)
                        {
                            var elementRemSpecial = StringTools.RemoveSpecialCharacters(filter.ToLower());

                            if (!string.IsNullOrEmpty(elementRemSpecial) && elementRemSpecial.Length >= 3)
                            {
                                var deviceNameToSearch = StringTools.RemoveSpecialCharacters(element.Element.Name);
                                var result = FuzzySearch.FuzzyMatchScoring(elementRemSpecial, deviceNameToSearch, out var score);

                                if (result && score >= -10)
                                {
                                    element.IsVisible = true;
                                }
                                else
                                {
                                    element.IsVisible = false;
                                }
                                continue;
                            }
                            if (!element.Element.Name.ToLower().Contains(filter.ToLower()))
                            {
                                element.IsVisible = false;
                            }
                            else
                            {
                                element.IsVisible = true;
                            }
                        }
                    }
                }
            }
        }

        public void ResetFilter()
        {
            // Undoes both filter modes: every section and every entry becomes visible, and each
            // section is collapsed.
            foreach (var view in StackLayout.Children)
            {
                var sectionView = view as AccordionSectionView;
                if (sectionView != null)
                {
                    sectionView.IsVisible = true;
                    sectionView.Close();

                    foreach (var element in sectionView.Views)
                    {
                        element.IsVisible = true;
                    }
                }
            }
        }
    }
}
