/*
 * Groups the version-control commands under one "Version Control" entry shared by the items,
 * repositories and tags context menus. The group is enabled for items and tags. For repositories
 * it is enabled only when the context holds a single repository and is NotAvailable otherwise. The
 * tags and repositories views of ContextMenuCommands filter the supplied commands by type, so each
 * menu receives only the commands that implement its context's command interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.Model.Repositories;
using Connecter.Model.Tags;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal class VCSItemsContextMenuCommandGroup : IItemsContextMenuCommandGroup, IRepositoriesContextMenuCommandGroup, ITagsContextMenuCommandGroup
	{
		public const string CommandGroupID = "VersionControl_VCSItemsContextMenuCommandGroup";

		public IEnumerable<IItemsContextMenuCommand> ContextMenuCommands { get; private set; }

		public string ID { get { return CommandGroupID; } }

		// Will be ordered at last position, after all the other extensions.
		public double OrderingPriority { get { return double.MaxValue; } }
		public ItemsContextMenuCommandType CommandType { get { return ItemsContextMenuCommandType.VersionControl; } }
		/// <summary>
		/// Explicit implementation returning the element type given at construction, while the
		/// public CommandType reports VersionControl in every case.
		/// </summary>
		ElementType ICommonCommand.CommandType { get { return mTagOrFoldersElementType; } }

		private readonly ElementType mTagOrFoldersElementType;

		public VCSItemsContextMenuCommandGroup(IEnumerable<IItemsContextMenuCommand> contextMenuCommands, ElementType tagOrFoldersElementType)
		{
			ContextMenuCommands = contextMenuCommands;
			mTagOrFoldersElementType = tagOrFoldersElementType;
		}

		public CommandStatus GetStatus(TagsContextMenuCommandContext ctx)
		{
			return CommandStatus.Enabled("Version Control");
		}

		public CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
		{
			return CommandStatus.Enabled("Version Control");
		}

		public CommandStatus GetStatus(RepositoriesContextMenuCommandContext ctx)
		{
			if (ctx.ContainsSingleRepository)
			{
				return CommandStatus.Enabled("Version Control");
			}

			return CommandStatus.NotAvailable;
		}

		IEnumerable<ICommonCommand<TagsContextMenuCommandContext, CommandStatus>> ICommandGroup<TagsContextMenuCommandContext>.ContextMenuCommands
		{
			// OfType filters on each read, so a command that implements only the items interface
			// is left out of the tags menu.
			get { return ContextMenuCommands.OfType<ICommonCommand<TagsContextMenuCommandContext, CommandStatus>>(); }
		}

		IEnumerable<ICommonCommand<RepositoriesContextMenuCommandContext, CommandStatus>> ICommandGroup<RepositoriesContextMenuCommandContext>.ContextMenuCommands
		{
			get { return ContextMenuCommands.OfType<ICommonCommand<RepositoriesContextMenuCommandContext, CommandStatus>>(); }
		}

		public event EventHandler RequiresRefresh;
	}
}
