/*
 * Records a file-name change on asset metadata so that it can be undone. The abstract base holds
 * the metadata. The concrete change reads the current name when it is constructed, so Revert can
 * restore it after Apply has set the new one. ApplyOn builds and applies a change in one step and
 * returns it for a later undo.
 */
using Connecter.IO;
using Connecter.Model;

namespace Connecter.ViewModels.ManageExternalFiles {
	internal abstract class ExternalFileChange {
		public IMaxAssetMetadata AssetMetadata { get; private set; }

		public ExternalFileChange( IMaxAssetMetadata assetMetadata ) {
			AssetMetadata = assetMetadata;
		}

		public abstract void Apply();

		public abstract void Revert();
	}

	internal class ExrnalFileFileNameChange : ExternalFileChange {
		public static ExrnalFileFileNameChange ApplyOn( IMaxAssetMetadata assetMetadata, FileName newFileName ) {
			var fileNameChange = new ExrnalFileFileNameChange( assetMetadata, newFileName );
			fileNameChange.Apply();
			return fileNameChange;
		}

		public FileName OldFileName { get; private set; }
		public FileName NewFileName { get; private set; }

		/// <summary>
		/// The old name is captured here rather than in Apply, so the change must be built before
		/// the metadata is renamed.
		/// </summary>
		public ExrnalFileFileNameChange( IMaxAssetMetadata assetMetadata, FileName newFileName ) : base( assetMetadata ) {
			NewFileName = newFileName;
			OldFileName = assetMetadata.FileName;
		}

		public override void Apply() {
			AssetMetadata.ChangeFileName( NewFileName );
		}

		public override void Revert() {
			AssetMetadata.ChangeFileName( OldFileName );
		}
	}
}
