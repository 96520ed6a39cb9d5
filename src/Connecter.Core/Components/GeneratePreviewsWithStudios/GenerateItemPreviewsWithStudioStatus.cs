/*
 * Result codes for generating one item's previews with a studio; None is 0, the default value.
 */
namespace Connecter.Components.GeneratePreviewsWithStudios
{
	public enum GenerateItemPreviewsWithStudioStatus
	{
		None,

		Failed,
		Successful,
		
		ServiceNotAvailable,
		StudiosDirectoryNotSet,
		StudiosDirectoryMissingFromFS,
		FileContentNotAvailableOnDisk,
	}
}
