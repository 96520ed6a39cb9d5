/*
 * Successful-rename outcome: no message, only the checkmark icon identifier.
 */
namespace Connecter.Components.BatchRenameAssets
{
	public class ResultTypeRenameSuccessfully : BatchRenameAssetsResultType
	{
		public override string Message
		{
			get { return null; }
		}

		public override string IconID
		{
			get { return @"CheckmarkIconGeometry"; }
		}
	}
}
