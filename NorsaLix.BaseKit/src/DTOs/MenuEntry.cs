/*
 * Bindable menu item holding a Xamarin.Forms image, a name, a command, and a group id with its
 * label. The property setters shown raise no change events, so bound views see a change only when
 * OnPropertyChanged is called with the property name.
 */
using System.ComponentModel;

using Xamarin.Forms;

namespace NorsaLix.BaseKit.DTOs
{
    public class MenuEntry : INotifyPropertyChanged
    {
        #region Property changed

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fires the PropertyChanged event
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            // Raising is skipped when no handler is subscribed, because invoking a null delegate
            // throws NullReferenceException.
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region Public Properties

        public Image entryIcon { get; set; }
        public string entryName { get; set; }
        public Command entryCommand { get; set; }
        public uint entryGroupID { get; set; }
        public string entryGroupString { get; set; }

        #endregion
    }
}
