namespace Connecter.IO
{
    /// <summary>
    /// Where one directory lies relative to another.
    /// </summary>
    public enum RelativeDirectoryPosition { SameDirectory, Subdirectory, SameLevel, ParentDirectory, DifferentHierarchy }
}
