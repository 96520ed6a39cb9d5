/*
 * Insert choice for batch rename: Position (0, the default) or Before (1).
 */
namespace Connecter.Components.BatchRenameAssets
{
	public enum InsertAtOptions
	{
		Position = 0,
		Before = 1
	}
}
