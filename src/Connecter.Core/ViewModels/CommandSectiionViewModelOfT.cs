/*
 * Keeps one section's command view models in a collection whose view sorts them by
 * OrderingPriority, and relays each child's execution and refresh events to the section's own
 * events. Commands are matched by reference to the wrapped ICommonCommand, so AddCommand skips a
 * second view model for the same command. Every view model that is added is hooked to three
 * events, and every one that is removed or disposed is unhooked, so subscriptions follow
 * membership. SetContext and RefreshWithCurrentContext update each child first and only then
 * recompute the section's IsVisible from the children.
 */
using System.Collections.Generic;
using System.ComponentModel;
using sybelio.Collections;
using System.Linq;
using System.Windows.Data;
using Connecter.Model;

namespace Connecter.ViewModels
{
    ///<summary>
    ///</summary>
    ///<typeparam name="TCommandContext"></typeparam>
    public class CommandSectiionViewModel<TCommandContext> : CommandSectiionViewModel where TCommandContext : class

    {
        /// <summary>
        /// Backing store for the sorted view; all adds and removes go through it so the view picks
        /// up each change.
        /// </summary>
        private readonly ObservableCollectionEx<ICommonCommandViewModel<TCommandContext>> mCommands;
        /// <summary>
        /// OrderableComparer casts every item to IOrderable, so each command view model held here
        /// must implement it for sorting to work.
        /// </summary>
        private readonly ListCollectionView mCommandsCollectionView;

        ///<summary>
        ///</summary>
        public ICollectionView Commands
        {
            get { return mCommandsCollectionView; }
        }

        ///<summary>
        ///</summary>
        public CommandSectiionViewModel(ElementType sectionType)
            : base(sectionType)
        {
            mCommands = new ObservableCollectionEx<ICommonCommandViewModel<TCommandContext>>();
            // With CustomSort set, display order follows OrderingPriority, not insertion order:
            // priorities 30, 10, 20 added in that order show as 10, 20, 30.
            mCommandsCollectionView = new ListCollectionView(mCommands) { CustomSort = OrderableComparer.Instance };
        }

        ///<summary>
        ///</summary>
        ///<param name="sectionType"></param>
        ///<param name="commands"></param>
        public CommandSectiionViewModel(ElementType sectionType, IEnumerable<ICommonCommandViewModel<TCommandContext>> commands)
            : base(sectionType)
        {
            mCommands = new ObservableCollectionEx<ICommonCommandViewModel<TCommandContext>>(commands);
            mCommandsCollectionView = new ListCollectionView(mCommands) { CustomSort = OrderableComparer.Instance };
            // Unlike AddCommand, this path does not filter duplicates; each supplied view model is
            // hooked as given.
            foreach (var vm in commands)
            {
                HookToEvents(vm);
            }
        }


        ///<summary>
        ///</summary>
        ///<param name="command"></param>
        ///<returns></returns>
        public bool ContainsCommand(ICommonCommand command)
        {
            // Uses reference identity, so a different command object that compares equal by value
            // is not found.
            return mCommands.Any(c => ReferenceEquals(c.CommonCommand, command));
        }


        ///<summary>
        ///</summary>
        ///<param name="command"></param>
        public void AddCommand(ICommonCommandViewModel<TCommandContext> command)
        {
            // Compares each wrapped command with the CommonCommand of the view model passed in,
            // so a view model wrapping a command already in this section is not added again.
            var exists = mCommands.Any(vm => ReferenceEquals(vm.CommonCommand, command.CommonCommand));

            // Hooking only on a real add keeps a single set of handlers for each view model added
            // this way.
            if (!exists)
            {
                mCommands.Add(command);
                HookToEvents(command);
            }
        }

        ///<summary>
        ///</summary>
        ///<param name="commands"></param>
        public void AddCommands(IEnumerable<ICommonCommandViewModel<TCommandContext>> commands)
        {
            foreach (var command in commands)
            {
                AddCommand(command);
            }
        }

        ///<summary>
        ///</summary>
        ///<param name="command"></param>
        public void RemoveCommand(ICommonCommand command)
        {
            // Looks up by wrapped command; the matched view model is unhooked but not disposed.
            var c = mCommands.FirstOrDefault(v => ReferenceEquals(v.CommonCommand, command));
            if (c != null)
            {
                mCommands.Remove(c);
                UnhookFromEvents(c);
            }
        }

        ///<summary>
        ///</summary>
        ///<param name="commands"></param>
        public void RemoveCommands(IEnumerable<ICommonCommand> commands)
        {
            foreach (var c in commands)
            {
                RemoveCommand(c);
            }
        }
        ///<summary>
        ///</summary>
        ///<param name="command"></param>
        public void RemoveCommand(ICommonCommandViewModel<TCommandContext> command)
        {
            // Remove returns false for a view model that is not held, which skips the unhook.
            if (mCommands.Remove(command))
            {
                UnhookFromEvents(command);
            }
        }

        ///<summary>
        ///</summary>
        ///<param name="commands"></param>
        public void RemoveCommands(IEnumerable<ICommonCommandViewModel<TCommandContext>> commands)
        {
            foreach (var command in commands)
            {
                RemoveCommand(command);
            }
        }

        private void UnhookFromEvents(ICommonCommandViewModel<TCommandContext> vm)
        {
            vm.ExecutingCommand -= OnEventHandlerExecutingCommand;
            vm.CommandExecuted -= OnCommandExecutedEventHandler;
            vm.RequiresRefresh -= OnCommandRequiresRefreshEventHandler;
        }

        private void OnEventHandlerExecutingCommand(object sender, System.EventArgs e)
        {
            // The child is passed on as the argument so listeners on the section learn which
            // command is executing; RequiresRefresh below is relayed without it.
            RaiseExecutingCommand((ICommonCommandViewModel)sender);
        }

        private void OnCommandExecutedEventHandler(object sender, System.EventArgs e)
        {
            RaiseCommandExecuted((ICommonCommandViewModel)sender);
        }

        private void OnCommandRequiresRefreshEventHandler(object sender, System.EventArgs e)
        {
            RaiseRequiresRefresh();
        }

        ///<summary>
        ///</summary>
        ///<param name="ctx"></param>
        public void SetContext(TCommandContext ctx)
        {
            // Each child takes the new context and refreshes itself before IsVisible is
            // recomputed, so the visibility check sees the updated children.
            foreach (var c in mCommands)
            {
                c.SetContext(ctx);
            }

            RefreshIsVisible();
        }

        ///<summary>
        ///</summary>
        public void RefreshWithCurrentContext()
        {
            foreach (var c in mCommands)
            {
                c.RefreshWithCurrentContext();
            }
            RefreshIsVisible();
        }

        private void RefreshIsVisible()
        {
            // Visible if any child is visible: one Enabled child among two NotAvailable ones keeps
            // the section shown, while an empty section or one whose children are all hidden is
            // hidden.
            IsVisible = mCommands.Any(c => c.IsVisible);
        }

        private void HookToEvents(ICommonCommandViewModel<TCommandContext> vm)
        {
            vm.ExecutingCommand += OnEventHandlerExecutingCommand;
            vm.CommandExecuted += OnCommandExecutedEventHandler;
            vm.RequiresRefresh += OnCommandRequiresRefreshEventHandler;
        }

        ///<summary>
        ///</summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            // Children are unhooked and disposed before Clear, since removing items inside the
            // foreach would throw InvalidOperationException.
            foreach (var c in mCommands)
            {
                UnhookFromEvents(c);
                var disc = c as BaseViewModel;
                disc?.Dispose();
            }
            mCommands.Clear();
        }
    }
}
