/*
 * One select option with display text, a value and a selection state that raises PropertyChanged
 * when it changes.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace NorsaLix.BaseKit.Elements
{
    public class SelectOption : INotifyPropertyChanged
	{
        public event PropertyChangedEventHandler PropertyChanged;

		[JsonProperty("text")]
		public string Text { get; set; }

		[JsonProperty("value")]
		public string Value { get; set; }

        /// <summary>
        /// Private, but Newtonsoft still reads and writes it through JsonProperty, so loading
        /// selected from JSON sets it without raising PropertyChanged.
        /// </summary>
        [JsonProperty("selected")]
        private bool isSelected { get; set; }

        public bool IsSelected
        {
            get { return isSelected; }

            // Raises PropertyChanged only on a real change. Setting true twice notifies once, and
            // nothing is raised when no handler is attached.
            set
            {
                var oldValue = isSelected;
                isSelected = value;

                if (this.PropertyChanged != null && oldValue != isSelected) {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }
	}
}
