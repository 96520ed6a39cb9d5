/*
 * Repository context-menu command that opens the target repository's directory in the models
 * visualizer.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Model.Repositories;

namespace Connecter.Components.ModelsVisualizer
{
	internal class OpenPbrMaterialFromRepository : IRepositoriesContextMenuCommand
	{
		private readonly IModelsVisualizerPresenterService mModelsVisualizerPresenterService;

		public string ID => "OpenPbrMaterialFromFolder";
		public string Title => "(INT) Open PBR Material";

		[ImportingConstructor]
		public OpenPbrMaterialFromRepository(IModelsVisualizerPresenterService modelVisualizerPresenterService)
		{
			mModelsVisualizerPresenterService = modelVisualizerPresenterService;
		}

		public RepositoriesContextMenuCommandAvailability GetStatus(RepositoriesContextMenuCommandContext ctx)
		{
			// Zero or several repositories make the command unavailable.
			bool isValid = ctx.Repositories.Count() == 1;
			return isValid
				? RepositoriesContextMenuCommandAvailability.Available
				: RepositoriesContextMenuCommandAvailability.Unavailable;
		}

		public void Execute(RepositoriesContextMenuCommandContext ctx)
		{
			// Execute uses ctx.Target rather than the single entry that GetStatus counted.
			mModelsVisualizerPresenterService.Visualize(ctx.Target.DirectoryPath);
		}
	}
}
