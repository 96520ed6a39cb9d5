/*
 * Carries the item whose local file is overwritten and the version whose hash and storage location
 * select the content to download.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal class DownloadAndUpdateFileContentToVersionActionParams
	{
        public IBaseItem Item { get; private set; }
        public IVersionDetails VersionDetails { get; private set; }

		public DownloadAndUpdateFileContentToVersionActionParams(IBaseItem item, IVersionDetails versionDetails)
		{
            this.Item = item;
            this.VersionDetails = versionDetails;
		}
	}
}
