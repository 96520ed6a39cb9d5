namespace Connecter.IO
{
    /// <summary>
    /// Attribute bits outside System.IO.FileAttributes, for cloud placeholder files.
    /// </summary>
    public enum FileAttributesEx
    {
        RecallOnOpen = 0x40000,
        Pinned = 0x80000,
        Unpinned = 0x100000,
        RecallOnDataAccess = 0x400000
    }
}
