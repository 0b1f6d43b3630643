/*
 * Chooses the list template for client-data rows, where each row is a string dictionary whose "0"
 * entry holds a field key; the answer is always DefaultEntry.
 */
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Services;
using Xamarin.Forms;
using System.Net.Mail;
using System.Collections.Generic;
using NorsaLix.BaseKit.Views.OnBoarding.ListView;
using System.Linq;

namespace NorsaLix.BaseKit.Views.OnBoarding
{
    public class ClientDataTemplateSelector : ListView.DataTemplateSelector
    {
        private Field[] _headerMapping;
        public ClientDataTemplateSelector(Field[] nameMapping)
        {
            _headerMapping = nameMapping;
        }
        public DataTemplate DefaultEntry { get; set; }
        public DataTemplate EmptyEntry { get; set; }
        public override DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var entry = item as Dictionary<string, string>;
            // Finds the first mapping field whose key text equals the row's "0" value and passes
            // its label to ViewService; a row with no matching field makes the [0] index throw.
            ViewService.Instance.GetVisibility(_headerMapping.Where(x => string.Equals(x.Key.ToString(), entry["0"])).ToArray()[0].Label);

            return DefaultEntry;
        }
    }
}
