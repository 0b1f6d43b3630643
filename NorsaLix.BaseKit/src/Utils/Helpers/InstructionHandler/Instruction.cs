/*
 * Holds a command name, its string parameters by key, and a typed result.
 */
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Utils.Helpers.InstructionHandler
{
    public class Instruction<T>
    {
        public T Result { get; set; }
        public string Cmd { get; set; }
        public Dictionary<string, string> Parameters { get; set; }
    }
}
