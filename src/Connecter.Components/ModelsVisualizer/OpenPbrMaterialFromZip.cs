/*
 * Item context-menu command that opens a zip file item in the models visualizer. GetStatus shows
 * it only when the context targets an item with a zip extension, and disables it when that file is
 * missing from the file system. OnExecute records the feature use and then visualizes the item.
 */
using System.ComponentModel.Composition;
using Connecter.IO;
using Connecter.Model.Items;

namespace Connecter.Components.ModelsVisualizer
{
	internal class OpenPbrMaterialFromZip : MainContextMenuCommandBase
	{
		private const string Title = "(INT) Open PBR Material";
		public override string ID => "OpenPbrMatInConnecter";
		public override double OrderingPriority => 40;

		private readonly IModelsVisualizerPresenterService mModelsVisualizerPresenterService;

		[ImportingConstructor]
		public OpenPbrMaterialFromZip(
			IModelsVisualizerPresenterService modelVisualizerPresenterService)
		{
			mModelsVisualizerPresenterService = modelVisualizerPresenterService;
		}

		public override ItemsContextMenuCommandStatus GetStatus(
			ItemsContextMenuCommandContext ctx)
		{
			if (!ctx.TargetsItem)
			{
				return new ItemsContextMenuCommandStatus(
					Title, ItemsContextMenuCommandAvailability.Hidden);
			}

			var target = ctx.Target.Item;

			var availability = ItemsContextMenuCommandAvailability.Available;

			// The extension is checked first, so a missing file without a zip extension is hidden
			// rather than disabled.
			if (!target.FilePath.FileExtension.IsZip())
			{
				availability = ItemsContextMenuCommandAvailability.Hidden;
			}
			else if (target.IsFileMissingInFS)
			{
				availability = ItemsContextMenuCommandAvailability.Disabled;
			}

			return new ItemsContextMenuCommandStatus(Title, availability);
		}

		protected override void OnExecute(ItemsContextMenuCommandContext ctx)
		{
			// The feature is tracked even when the context targets no item and nothing is
			// visualized.
			Analytics.TrackFeature(Analytics.Features.Files_ShowModelsVisualizer);
			if (ctx.TargetsItem)
			{
				var target = ctx.Target;
				mModelsVisualizerPresenterService.Visualize(target.Item);
			}
		}
	}
}
