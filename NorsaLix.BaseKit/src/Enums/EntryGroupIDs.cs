namespace NorsaLix.BaseKit.Enums
{
    /// <summary>
    /// Group ids of the side-menu entries; System matches the 3 of the system entries that
    /// ContentUIPage adds.
    /// </summary>
    public enum EntryGroupIDs : uint
    {
        Menu = 1,
        Utils = 2,
        System = 3
    }
}
