/*
 * Outcome for a manual edit; it has no message and an empty icon identifier.
 */
namespace Connecter.Components.BatchRenameAssets
{
	public class ResultTypeEditApplied : BatchRenameAssetsResultType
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
