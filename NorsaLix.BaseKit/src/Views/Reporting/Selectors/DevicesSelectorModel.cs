/*
 * A selectable list row holding an id, UUID and name. Only IsSelected raises PropertyChanged, so a
 * two-way bound switch and the model stay in step.
 */
using System.ComponentModel;

namespace NorsaLix.BaseKit.Views.Reporting.Selectors
{
    public class DevicesSelectorModel : INotifyPropertyChanged
    {
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public long? Id { get; set; }
        public string UUID { get; set; }
        public string Name { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // The event fires on every assignment, even when the value does not change.
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public DevicesSelectorModel()
        {
        }

        /// <summary>
        /// Copies the four values only. Handlers attached to the source's PropertyChanged are not
        /// carried over.
        /// </summary>
        public DevicesSelectorModel(DevicesSelectorModel model)
        {
            Id = model.Id;
            UUID = model.UUID;
            Name = model.Name;
            IsSelected = model.IsSelected;
        }
    }
}
