/*
 * Lets an item be tested as video by passing its Extension to IVideoFilesManager.IsVideo.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
	public static class IVideoFilesManagerExtensions
	{
		public static bool IsVideo(this IVideoFilesManager manager, IBaseItem item)
		{
			return manager.IsVideo(item.Extension);
		}
	}
}
