/*
 * Device replacement record on top of BaseRecord, holding the old and new device ids and the
 * replacement time.
 */
using System;

namespace NorsaLix.BaseKit.DTOs
{
    public class ReplacementRecord : BaseRecord
    {
        #region Public Properties

        public string OldDeviceId { get; set; }
        public string NewDeviceId { get; set; }
        public DateTime Replacement { get; set; }

        #endregion
    }
}
