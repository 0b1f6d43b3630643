using System.Threading.Tasks;

namespace NorsaLix.BaseKit.Utils.Helpers.InstructionHandler
{
    /// <summary>
    /// Parameters come in as one string, and results go out as an int array.
    /// </summary>
    public interface IDataSourceExecutor
    {
 
        /// <summary>
        /// Returns the int[] with the values after executing all instructions
        /// </summary>
        Task<int[]> GetResults(string parameters);
    }
}
