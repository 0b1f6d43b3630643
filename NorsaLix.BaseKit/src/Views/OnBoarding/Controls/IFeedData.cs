using System.Collections.Generic;

namespace NorsaLix.BaseKit.Views.OnBoarding.Controls
{
    /// <summary>
    /// Fills the fields of a T with values keyed by field name.
    /// </summary>
    public interface IFeedData<T>
    {
        T Current { get; set; }

        void PutData(IDictionary<string, string> data);
    }
}
