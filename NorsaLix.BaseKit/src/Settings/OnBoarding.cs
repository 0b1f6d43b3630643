/*
 * Holds only the constant "default"; instances carry no state.
 */
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorsaLix.BaseKit.Settings
{
    public class OnBoarding
    {
        public const string Default = "default";

        public OnBoarding()
        {
        }
    }
}
