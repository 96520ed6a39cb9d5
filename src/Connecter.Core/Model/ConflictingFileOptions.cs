/*
 * Choices for a conflicting file; None is the zero default value.
 */
namespace Connecter.Model
{
    public enum ConflictingFileOptions
    {
        None,
	    CopyAndReplace,
	    DontCopy,
	    CopyButKeepBothFiles
    }
}
