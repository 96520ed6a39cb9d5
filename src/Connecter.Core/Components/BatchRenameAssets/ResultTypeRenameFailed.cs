/*
 * Failed-rename outcome: an error message with the error dialog icon identifier.
 */
namespace Connecter.Components.BatchRenameAssets
{
	public class ResultTypeRenameFailed : BatchRenameAssetsResultType
	{
		public override string Message
		{
			get { return @"Renaming failed."; }
		}

		public override string IconID
		{
			get { return @"MessageDialogErrorIconGeometry"; }
		}
	}
}
