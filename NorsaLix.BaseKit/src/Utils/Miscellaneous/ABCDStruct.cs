/*
 * Four unsigned 32-bit fields, A to D, held as a value type.
 */
namespace NorsaLix.BaseKit.Utils.Miscellaneous
{
    struct ABCDStruct
    {
        public uint A;
        public uint B;
        public uint C;
        public uint D;
    }
}
