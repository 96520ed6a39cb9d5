/*
 * Context-menu command that opens a material in the PBR viewer. It is offered for a single
 * targeted zip item or for any SBSAR item, and it is disabled when the item's file is missing from
 * disk. When run, it records feature usage and sends a load-material message built from the item's
 * file path.
 */
using System.ComponentModel.Composition;

using Connecter.Components.ModelsVisualizer;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.Items;

namespace Connecter.ViewModels.MaterialBuilder
{
	/// <summary>
	/// The Shared creation policy makes the MEF container hand out a single instance of this
	/// command.
	/// </summary>
	[Export(typeof(IItemsContextMenuCommand))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class OpenPbrMaterialFromZip : ItemsContextMenuCommandBase
	{
		public override double OrderingPriority
		{
			get { return 105; }
		}

		public override ItemsContextMenuCommandType CommandType
		{
			get { return ItemsContextMenuCommandType.PreviewAsset; }
		}

		public OpenPbrMaterialFromZip ()
			: base(CommandShortcuts.PBRMaterialPreview)
		{
		}

		public override CommandStatus GetStatus (ItemsContextMenuCommandContext ctx)
		{
			if (IsAvailable(ctx))
			{
				// This check runs only after availability passes, so a missing file greys the
				// entry out instead of hiding it.
				if (ctx.Target.Item.IsFileMissingInFS)
				{
					return CommandStatus.Disabled("PBR Material Preview");
				}
				return CommandStatus.Enabled("PBR Material Preview");
			}

			return CommandStatus.NotAvailable;
		}

		protected override void OnExecute (ItemsContextMenuCommandContext ctx)
		{
			Analytics.TrackFeature(Analytics.Features.Files_ShowModelsVisualizer);
			MessageBus.SendMessage(new LoadMaterialInPBRViewerMessage(Connecter.Components.ModelsVisualizer.MaterialSource.FromFilePath(ctx.Target.Item.FilePath)));
		}

		private static bool IsAvailable (ItemsContextMenuCommandContext ctx)
		{
			// Because && binds tighter than ||, the single-item requirement applies only to zip
			// files. An SBSAR item passes even when more than one item is targeted.
			return ctx.TargetsSingleItem && ctx.Target.Item.FilePath.FileExtension.IsZip()
				|| ctx.Target.Item.FilePath.FileExtension.IsSBSAR();
		}
	}
}
