/*
 * Holds no data; it has only a public parameterless constructor.
 */
namespace NorsaLix.BaseKit
{
    public class SetupState
    {
        public SetupState() {}
    }
}
