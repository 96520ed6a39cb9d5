/*
 * Carries the item whose local file is updated and the target version's details; the action
 * rejects a null version as an unversioned asset.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal class UpdateFileContentToLatestVersionActionParams
	{
        public IBaseItem Item { get; private set; }
        public IVersionDetails VersionDetails { get; private set; }

		public UpdateFileContentToLatestVersionActionParams(IBaseItem item, IVersionDetails versionDetails)
		{
            this.Item = item;
            this.VersionDetails = versionDetails;
		}
	}
}
