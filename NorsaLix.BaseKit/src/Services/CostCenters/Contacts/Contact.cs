namespace NorsaLix.BaseKit.Services.CostCenters.Contacts
{
    /// <summary>
    /// A contact as edited in the cost-center view.
    /// </summary>
    public class Contact
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string MobilephoneNumber { get; set; }
    }
}
