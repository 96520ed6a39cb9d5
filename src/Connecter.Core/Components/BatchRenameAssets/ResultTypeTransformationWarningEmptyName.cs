/*
 * Warning outcome for a name that would become empty, shown with the warning icon identifier.
 */
namespace Connecter.Components.BatchRenameAssets
{
	public class ResultTypeTransformationWarningEmptyName : BatchRenameAssetsResultType
	{
		public override string Message
		{
			get { return @"Filename can't be empty."; }
		}

		public override string IconID
		{
			get { return @"MessageDialogWarningIconGeometry"; }
		}
	}
}
