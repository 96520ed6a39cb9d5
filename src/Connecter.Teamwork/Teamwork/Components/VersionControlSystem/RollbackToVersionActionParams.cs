/*
 * Holds the inputs of a rollback: the item, the version to roll back to, the description given to
 * the new version, and an upload progress sink.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal class RollbackToVersionActionParams
	{
		public BaseItem Item { get; private set; }
        public IVersionDetails VersionDetails { get; private set; }
        public string Description { get; private set; }
        public IProgress<StoreFileContentProgressData> UploadProgress { get; private set; }

		public RollbackToVersionActionParams(IBaseItem item, IVersionDetails versionDetails, string description, IProgress<StoreFileContentProgressData> uploadProgress)
		{
            // The cast throws InvalidCastException when the item is not a BaseItem, so only that
            // type can be rolled back.
            this.Item = ((BaseItem)item);
            this.VersionDetails = versionDetails;
            this.Description = description;
            this.UploadProgress = uploadProgress;
        }
	}
}
