/*
 * Plain holder of an int-to-int dictionary that starts null.
 */
using System.Collections.Generic;

namespace NorsaLix.BaseKit.DTOs
{
    public class ServiceMapping
    {
        #region Public Properties

        public Dictionary<int, int> Mappings { get; set; }

        #endregion
    }
}
