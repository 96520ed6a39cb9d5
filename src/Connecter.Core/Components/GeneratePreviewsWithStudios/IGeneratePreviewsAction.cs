/*
 * A tracked preview generation action for one item file, carrying application info and able to
 * produce an action representing its state.
 */
using Connecter.IO;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
	public interface IGeneratePreviewsAction : IActionWithExecutionStatus<GenerateItemPreviewsWithStudioResult>, IContainCreatedAt
	{
		FilePath ItemFilePath { get; }
		string ApplicationInfo { get; }

		IGeneratePreviewsAction GetStateRepresentingAction();
	}
}
