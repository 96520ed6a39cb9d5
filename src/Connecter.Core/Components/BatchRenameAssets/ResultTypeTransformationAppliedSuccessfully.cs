/*
 * Outcome when a transformation was applied; it shows no message and no icon.
 */
namespace Connecter.Components.BatchRenameAssets
{
	public class ResultTypeTransformationAppliedSuccessfully : BatchRenameAssetsResultType
	{
		public override string Message
		{
			get { return null; }
		}

		public override string IconID
		{
			get { return ""; }
		}
	}
}
