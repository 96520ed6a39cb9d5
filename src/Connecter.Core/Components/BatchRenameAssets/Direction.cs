/*
 * Direction for batch rename: left-to-right (0, the default) or right-to-left.
 */
namespace Connecter.Components.BatchRenameAssets
{
	public enum Direction
	{
		[System.ComponentModel.Description("Left-to-right >>")]
		LeftToRight = 0,
		[System.ComponentModel.Description("Right-to-left <<")]
		RightToLeft = 1
	}
}
