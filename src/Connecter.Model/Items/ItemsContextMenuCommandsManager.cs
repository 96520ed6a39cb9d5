/*
 * Keeps the registry of context-menu elements and runs commands by ID, by mouse double-click or by
 * keyboard shortcut. The constructor builds one section per command type, sorted by type, with
 * each section's elements sorted by ordering priority. It also builds a flat list of runnable
 * commands that includes the commands inside groups. Register and unregister keep the sections and
 * the flat lists in step, and the async variants queue that same work through the dispatcher
 * service. The execution methods search the flat list, plus any context-specific commands, and
 * pass each candidate to ExecuteCommandCore, which checks the command's status before executing
 * it.
 */
using Connecter.Services;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;

using System.Windows.Threading;

namespace Connecter.Model.Items {
	[Export(typeof(IItemsContextMenuCommandsManager))]
	[Export(typeof(IItemsContextMenuService))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class ItemsContextMenuCommandsManager : IItemsContextMenuCommandsManager, IItemsContextMenuService {

		public IEnumerable<IItemsContextMenuCommandSection> Sections { get; private set; }
		public IEnumerable<IItemsContextMenuCommandBase> AllCommands { get { return mAllCommands; } }
		public IEnumerable<IItemsContextMenuVisualCommand> VisualCommands { get { return mVisualCommands; } }

		readonly IDispatcherService mDispatcherService;
		ImmutableArray<IItemsContextMenuCommandBase> mAllCommands;
		ImmutableArray<IItemsContextMenuVisualCommand> mVisualCommands;


		#region Constructors

		[ImportingConstructor]
		public ItemsContextMenuCommandsManager(IDispatcherService dispatcherService,
			[ImportMany] IEnumerable<IItemsContextMenuCommand> commands,
			[ImportMany] IEnumerable<IItemsContextMenuCommandGroup> commandGroups,
			[ImportMany] IEnumerable<IItemsContextMenuVisualCommand> visualCommands
		) {
			mDispatcherService = dispatcherService;
			mVisualCommands = visualCommands.ToImmutableArray();

			// Commands and groups become section elements here, while imported visual commands go
			// only into the flat lists.
			var elements = commands.Cast<IItemsContextMenuElement>().Concat(commandGroups);

			//Two steps ensure ordered list.
			var orderedByCommandTypeElements = elements.GroupBy(i => i.CommandType).OrderBy(g => g.Key);
			// Example: type A elements with priorities 3 and 1 and a type B element with priority
			// 2 give the sections [A: 1, 3] and [B: 2], assuming A orders before B.
			Sections = orderedByCommandTypeElements.Select(g => new ItemsContextMenuCommandSection(g.Key, g.OrderBy(o => o.OrderingPriority).ToImmutableArray()))
				.ToArray();

			// Union drops duplicates, so a command that was imported directly and also sits inside
			// a group appears once.
			mAllCommands = commands.Cast<IItemsContextMenuCommandBase>().
				Union(mVisualCommands).
				Union(commandGroups.SelectMany(g => g.ContextMenuCommands)).OrderBy(c => c.OrderingPriority).ToImmutableArray();
		}

		#endregion

		#region Public functions

		public void RegisterCommand(IItemsContextMenuElement element) {
			// If no section exists for the element's type, AddNewSection creates an empty one and
			// keeps the sections ordered by type.
			var section = Sections.FirstOrDefault(s => s.CommandType == element.CommandType) as ItemsContextMenuCommandSection;
			if (section == null) {
				section = AddNewSection(element.CommandType);
			}

			// The flat lists change only when the section accepted the element, so registering the
			// same element twice adds nothing. A group contributes its inner commands to
			// mAllCommands, not itself.
			if (section.AddCommand(element)) {
				if (element is IItemsContextMenuCommandBase) {
					mAllCommands = mAllCommands.Add((IItemsContextMenuCommandBase)element);
					if (element is IItemsContextMenuVisualCommand) {
						mVisualCommands = mVisualCommands.Add((IItemsContextMenuVisualCommand)element);
					}
				} else if (element is IItemsContextMenuCommandGroup) {
					var group = (IItemsContextMenuCommandGroup)element;
					mAllCommands = mAllCommands.AddRange(group.ContextMenuCommands);
				}
			}
		}

		/// <summary>
		/// ImmutableArray Remove and RemoveRange leave the array unchanged for items that are not
		/// present, so unregistering an unknown element changes nothing.
		/// </summary>
		public void UnregisterCommand(IItemsContextMenuElement element) {
			if (element is IItemsContextMenuCommandBase) {
				mAllCommands = mAllCommands.Remove((IItemsContextMenuCommandBase)element);
				if (element is IItemsContextMenuVisualCommand) {
					mVisualCommands = mVisualCommands.Remove((IItemsContextMenuVisualCommand)element);
				}
			} else if (element is IItemsContextMenuCommandGroup) {
				var group = (IItemsContextMenuCommandGroup)element;
				mAllCommands = mAllCommands.RemoveRange(group.ContextMenuCommands);
			}

			// The section is found by containment, not by command type, and an emptied section
			// stays in Sections.
			var section = Sections.FirstOrDefault(s => s.ContainsCommand(element)) as ItemsContextMenuCommandSection;
			if (section != null) {
				section.RemoveCommand(element);
			}
		}

		/// <summary>
		/// The async variants run the synchronous method through the dispatcher service at normal
		/// priority and return its task.
		/// </summary>
		public Task RegisterCommandAsync(IItemsContextMenuElement command) {
			return mDispatcherService.SendWorkAsync(() => { RegisterCommand(command); }, DispatcherPriority.Normal);
		}

		public Task UnregisterCommandAsync(IItemsContextMenuElement command) {
			return mDispatcherService.SendWorkAsync(() => { UnregisterCommand(command); }, DispatcherPriority.Normal);
		}

		public void UnregisterCommandWithID(string commandID) {
			// The search covers only the section elements, not commands nested inside groups, and
			// the first element with a matching ID wins.
			var command = Sections.SelectMany(s => s.Elements).FirstOrDefault(s => s.ID == commandID);
			if (command != null) {
				UnregisterCommand(command);
			}
		}

		public Task UnregisterCommandWithIDAsync(string commandID) {
			return mDispatcherService.SendWorkAsync(() => { UnregisterCommandWithID(commandID); }, DispatcherPriority.Normal);
		}

		public bool ExecuteCommandByID(string commandID, ItemsContextMenuCommandsData data) {
			return ExecuteCommandByID(commandID, data.CommandContext, data.ContextSpecificCommands);
		}

		public bool ExecuteCommandByID(string commandID, ItemsContextMenuCommandContext ctx, ItemsContextSpecificCommands contextSpecificCommands) {
			// Returns false both when no command has the ID and when its status blocks execution.
			var cmd = GetAllCommands(contextSpecificCommands).FirstOrDefault(c => c.ID == commandID);
			return cmd != null && ExecuteCommandCore(cmd, ctx);
		}

		public bool ExecuteCommandFromMouseDoubleClick(ItemsContextMenuCommandsData data) {
			return ExecuteCommandFromMouseDoubleClick(data.CommandContext, data.ContextSpecificCommands);
		}

		public bool ExecuteCommandFromMouseDoubleClick(ItemsContextMenuCommandContext ctx, ItemsContextSpecificCommands contextSpecificCommands) {
			bool executed = false;
			// Candidates are tried in ascending double-click priority. Example: with priorities 2
			// (disabled) and 5 (enabled), 2 is tried and fails, then 5 runs and the method returns
			// true.
			foreach (var c in GetAllCommands(contextSpecificCommands).Where(c => c.MouseDoubleClickPriority.IsNotNullOrNone()).OrderBy(c => c.MouseDoubleClickPriority)) {
				var commandExecuted = ExecuteCommandCore(c, ctx);
				if (commandExecuted) {
					executed = true;
					break;
				}
			}
			return executed;
		}

		public bool ExecuteCommandFromShortcut(KeyCombination shortcut, ItemsContextMenuCommandsData data) {
			return ExecuteCommandFromShortcut(shortcut, data.CommandContext, data.ContextSpecificCommands);
		}

		public bool ExecuteCommandFromShortcut(KeyCombination shortcut, ItemsContextMenuCommandContext ctx, ItemsContextSpecificCommands contextSpecificCommands) {
			bool executed = false;
			// The first command that has a matching shortcut and whose status allows execution
			// runs, and the loop stops there.
			foreach (var c in GetAllCommands(contextSpecificCommands)) {
				if (c.ShortcutConfigurations.Any(s => s.Shortcut == shortcut)) {
					var commandExecuted = ExecuteCommandCore(c, ctx);
					if (commandExecuted) {
						executed = true;
						break;
					}
				}
			}
			return executed;
		}

		#endregion

		#region Private functions

		ItemsContextMenuCommandSection AddNewSection(ItemsContextMenuCommandType commandType) {
			var section = new ItemsContextMenuCommandSection(commandType, ImmutableArray<IItemsContextMenuElement>.Empty);

			// Sections is replaced with a new sorted array rather than changed in place.
			var sectionsList = Sections.ToList();
			sectionsList.Add(section);

			//Sort sections by command type
			Sections = sectionsList.OrderBy(s => s.CommandType).ToArray();
			return section;
		}

		IEnumerable<IItemsContextMenuCommandBase> GetAllCommands(ItemsContextSpecificCommands contextSpecificCommands) {
			// A null argument means there are no extra commands. Otherwise Union adds the
			// context-specific commands and drops duplicates.
			if (contextSpecificCommands == null) {
				return mAllCommands;
			}
			return mAllCommands.Union(contextSpecificCommands.AllCommands);
		}

		bool ExecuteCommandCore(IItemsContextMenuCommandBase cmd, ItemsContextMenuCommandContext ctx) {
			if (cmd is IItemsContextMenuCommand) {
				return ExecuteCommandCore((IItemsContextMenuCommand)cmd, ctx);
			}
			// Anything that is not an IItemsContextMenuCommand is cast to a visual command, so any
			// other type throws InvalidCastException.
			return ExecuteCommandCore((IItemsContextMenuVisualCommand)cmd, ctx);
		}

		bool ExecuteCommandCore(IItemsContextMenuCommand cmd, ItemsContextMenuCommandContext ctx) {
			var commandStatus = cmd.GetStatus(ctx);
			// Only Enabled counts, and any other availability returns false without executing.
			if (commandStatus.Availability == CommandAvailability.Enabled) {
				cmd.Execute(ctx);
				return true;
			}
			return false;
		}

		bool ExecuteCommandCore(IItemsContextMenuVisualCommand cmd, ItemsContextMenuCommandContext ctx) {
			var commandStatus = cmd.GetStatus(ctx);
			// A visual command runs for any status other than NotAvailable.
			if (commandStatus != ItemsContextMenuVisualCommandStatus.NotAvailable) {
				cmd.Execute(ctx);
				return true;
			}
			return false;
		}

		#endregion
	}
}
