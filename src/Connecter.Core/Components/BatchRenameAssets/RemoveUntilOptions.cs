/*
 * End of a removal: Count (0, the default), Before (1) or TheEnd (2).
 */
namespace Connecter.Components.BatchRenameAssets
{
	public enum RemoveUntilOptions
    {
        Count = 0,
        Before = 1,
        TheEnd = 2
    }
}
