/*
 * Warning outcome when the new name matches a file that already exists in the same folder; it uses
 * the warning icon identifier.
 */
namespace Connecter.Components.BatchRenameAssets
{
	public class ResultTypeTransformationWarningNameAlreadyExist : BatchRenameAssetsResultType
	{
		public override string Message
		{
			get { return @"File with the same name already exist in the same folder."; }
		}

		public override string IconID
		{
			get { return @"MessageDialogWarningIconGeometry"; }
		}
	}
}
