using System.Collections.Generic;

namespace NorsaLix.BaseKit.Services.CostCenters
{
    /// <summary>
    /// A cost center as edited in the app; Contacts is written back in full on every update.
    /// </summary>
    public class CostCenter
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public List<CostCenterContact> Contacts { get; set; } = new List<CostCenterContact>();
    }
}
