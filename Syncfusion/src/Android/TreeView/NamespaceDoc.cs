using System.Diagnostics.CodeAnalysis;

namespace Syncfusion.Android.TreeView
{
    /// <summary>
    /// The <see cref="NamespaceDoc"/> class is used as documentation for your namespace.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1400:AccessModifierMustBeDeclared", Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Reviewed. Suppression is OK here.")]
    internal class NamespaceDoc 
    {
        /// <summary>
        /// This is just a stub constructor to compile the code.
        /// </summary>
        public NamespaceDoc()
        {
        }
    }
}
