/*
 * Starting outcome before any transformation: no message and an empty icon identifier.
 */
namespace Connecter.Components.BatchRenameAssets
{
	public class ResultTypeTransformationNotApplied : BatchRenameAssetsResultType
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
