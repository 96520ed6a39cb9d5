/*
 * Warning outcome when several renamed files in one folder would end up with the same name; it
 * uses the warning icon identifier.
 */
namespace Connecter.Components.BatchRenameAssets
{
	public class ResultTypeTransformationWarningSameNames : BatchRenameAssetsResultType
	{
		public override string Message
		{
			get { return @"Multiple files with the same name can't be created in the same folder."; }
		}

		public override string IconID
		{
			get { return @"MessageDialogWarningIconGeometry"; }
		}
	}
}
