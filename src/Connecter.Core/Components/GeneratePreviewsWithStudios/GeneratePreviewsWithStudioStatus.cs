/*
 * Result codes for a preview generation run; None is the default value.
 */
using Connecter.IO;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
	public enum GeneratePreviewsWithStudioStatus
	{
		None,

		Failed,
		Successful,
		
		ServiceNotAvailable
	}
}
