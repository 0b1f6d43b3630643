/*
 * Binds a trip's display data to a selectable map route. Only IsSelected raises PropertyChanged.
 * Its setter stores the flag, copies it to Route.IsSelected and then notifies, so Route must be
 * set first. Otherwise the setter throws after updating the field and before notifying.
 */
using System;
using System.ComponentModel;
using NorsaLix.BaseKit.DTOs;
namespace NorsaLix.BaseKit.ViewModels
{
	public class Trip : INotifyPropertyChanged
    {

        bool _isSelected;


		public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


		public SelectableMapRoute Route { get; set; }

        /// <summary>
        /// Plain auto-properties; changing them raises no notification.
        /// </summary>
        public string TripName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public TimeSpan Duration { get; set; }

        public string Distance { get; set; }

        public MapRoute TripRoute { get; set; }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                this.Route.IsSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }
    }
}
