/*
 * Outcome codes for studio operations; Successful is 0, the default.
 */
namespace Connecter.Components.GeneratePreviewsWithStudios
{
	public enum StudiosActionStatus
	{
		Successful,
		StudiosDirectoryNotSet,
		StudiosDirectoryMissingFromFS
	}
}
