/*
 * Working state for renaming one asset: the original name, the name being transformed, its running
 * number, the settings and the outcome so far.
 */
using Connecter.IO;
using sybelio;

namespace Connecter.Components.BatchRenameAssets
{
	public class AssetsNameTransformContext 
	{
		private BatchRenameAssetsResultType mResultType;
		public FileName OriginalFileName { get; private set; }
		public string TransformedFileName { get; set; }
		public int Number { get; set; }
		public BatchRenameAssetsTransformationSettings Settings { get; set; }

		public BatchRenameAssetsResultType ResultType
		{
			get { return mResultType; }
			set
			{
				if (ReferenceEquals(mResultType, value))
					return;

				mResultType = value;
			}
		}

		public AssetsNameTransformContext(FileName originalFileName, int number, BatchRenameAssetsTransformationSettings settings)
		{
			OriginalFileName = originalFileName;
			// The transformation starts from the original's NameWithoutExtension, and the outcome
			// starts as TransformationNotApplied.
			TransformedFileName = originalFileName.NameWithoutExtension;
			Number = number;
			Settings = settings;
			ResultType = BatchRenameAssetsResultType.TransformationNotApplied;
		}
	}
}
