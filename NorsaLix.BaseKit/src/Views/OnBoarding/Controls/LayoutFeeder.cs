/*
 * Keeps a map from key to text Entry so a dictionary of values can be shown in those entries:
 * SetChildren registers the entries, then PutData writes matching values into them and locks them.
 */
using System.Collections.Generic;
using NorsaLix.BaseKit.DTOs;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.OnBoarding.Controls
{
    /// <summary>
    /// resposible for filling entities with content from a view
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class LayoutFeeder<T> : IFeedData<Layout>
    {
        private Dictionary<string, Entry> _dataViews;

        public LayoutFeeder()
        {
            _dataViews = new Dictionary<string, Entry>();
        }

        public Layout Current { get; set; }
        public T Record { get; set; }


        /// <summary>
        /// Keys with no registered entry are skipped; each matched entry gets its value and is
        /// disabled so it can't be edited.
        /// </summary>
        public void PutData(IDictionary<string, string> data)
        {
            foreach (var entry in data)
                if (_dataViews.ContainsKey(entry.Key))
                {
                    _dataViews[entry.Key].IsEnabled = false;
                    _dataViews[entry.Key].Text = entry.Value;
                }
        }

        /// <summary>
        /// Calls add to the earlier entries; a key already registered makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public void SetChildren(IDictionary<string, Entry> children)
        {
            foreach (var item in children)
                _dataViews.Add(item.Key, item.Value);
        }
    }
}
