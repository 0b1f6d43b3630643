using System.Collections.ObjectModel;

namespace NorsaLix.BaseKit.ViewModels.CostCenters
{
    /// <summary>
    /// Source of the contact picker; the combo box shows Name and selects by ID.
    /// </summary>
    public class ContactsViewModel
    {
        public ObservableCollection<ContactVM> ContactCollection { get; } = new ObservableCollection<ContactVM>();

        public class ContactVM
        {
            public int ID { get; set; }

            public string Name { get; set; }
        }
    }
}
