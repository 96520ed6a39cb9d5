/*
 * Keeps a list of context menu sections and files commands, checkable commands and command groups
 * into them, creating a section when a command needs one that is not there yet. The synchronous
 * methods change the shared section list directly, while each Async variant wraps the same
 * synchronous call in work sent through the dispatcher service at normal priority and returns that
 * service's task. Removal only acts when a section for the command is found, so unregistering a
 * command that has no section does nothing.
 */
using Connecter.Model;
using Connecter.Services;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Connecter.UI
{
    /// <summary>
    /// Implements a type that supports adding and removing commands to a list of 
    /// context menu sections.
    /// </summary>
    public class ContextMenuCommandsRegistry<TCommand, TCheckableCommand, TCommandGroup, TCommandContext>
        : IContextMenuService<TCommand, TCheckableCommand, TCommandGroup>
        where TCommand : class, ICommand<TCommandContext>
        where TCheckableCommand : class, ICheckableCommand<TCommandContext>
        where TCommandGroup : class, ICommandGroup<TCommandContext>
        where TCommandContext : class
    {
        #region Fields

        /// <summary>
        /// Used only by the Async methods, to run registration and removal work through the
        /// dispatcher.
        /// </summary>
        private readonly IDispatcherService mDispatcherService;

        /// <summary>
        /// Lists of command sections to use to add or remove an existing or new section.
        /// </summary>
        public IReadOnlyList<CommandSection<ICommonCommand>> Sections { get { return mSections; } }
        /// <summary>
        /// Backing list for Sections; readers of Sections see later additions and removals because
        /// the same list object is returned.
        /// </summary>
        private readonly List<CommandSection<ICommonCommand>> mSections 
            = new List<CommandSection<ICommonCommand>>();
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public ContextMenuCommandsRegistry ( IDispatcherService dispatcherService )
        {
            mDispatcherService = dispatcherService;
        }

        #endregion

        #region Interface Implementations

        #region IContextMenuService Interface Implementation

        public void RegisterCommand ( ICommonCommand cmd )
        {
            // The casts pick a typed overload; without them the call would resolve back to this
            // same method. Checkable commands must be TCheckableCommand and all others TCommand,
            // or the cast throws InvalidCastException.
            if ( cmd is ICheckableCommand )
                RegisterCommand( ( TCheckableCommand ) cmd );
            else
                RegisterCommand( ( TCommand ) cmd );
        }

        public void RegisterCommands ( IEnumerable<ICommonCommand> allCommands )
        {
            // Commands are registered one at a time in enumeration order, so if a cast throws, the
            // loop stops and the commands before it stay registered.
            foreach ( var cmd in allCommands )
                RegisterCommand( cmd );
        }

        public void RegisterCommand ( TCommand command )
        {
            // Gets the section this command belongs to, creating one in mSections when needed, and
            // then adds the command to it.
            var containingSection = mSections.GetOrCreateSectionForCommand( command );
            containingSection.AddCommand( command );
        }

        public void UnregisterCommand ( TCommand command )
        {
            // A null result means no section holds the command, so the removal is skipped.
            var containingSection = mSections.TryGetSectionForCommand( command );
            if ( containingSection != null )
                containingSection.RemoveCommand( command );
        }

        public Task RegisterCommandAsync ( TCommand command )
        {
            // The registration runs as work handed to the dispatcher service rather than directly
            // on the calling thread; the returned task is the one that service gives back.
            return mDispatcherService.SendWorkAsync( () =>
            {
                RegisterCommand( command );
            }, DispatcherPriority.Normal );
        }

        public Task UnregisterCommandAsync ( TCommand command )
        {
            return mDispatcherService.SendWorkAsync( () =>
            {
                UnregisterCommand( command );
            }, DispatcherPriority.Normal );
        }

        public void RegisterCommand ( TCheckableCommand command )
        {
            var containingSection = mSections.GetOrCreateSectionForCommand( command );
            containingSection.AddCommand( command );
        }

        public void UnregisterCommand ( TCheckableCommand command )
        {
            var containingSection = mSections.TryGetSectionForCommand( command );
            if ( containingSection != null )
                containingSection.RemoveCommand( command );
        }

        public Task RegisterCommandAsync ( TCheckableCommand command )
        {
            return mDispatcherService.SendWorkAsync( () =>
            {
                RegisterCommand( command );
            }, DispatcherPriority.Normal );
        }

        public Task UnregisterCommandAsync ( TCheckableCommand command )
        {
            return mDispatcherService.SendWorkAsync( () =>
            {
                UnregisterCommand( command );
            }, DispatcherPriority.Normal );
        }

        public void RegisterCommand ( TCommandGroup command )
        {
            var containingSection = mSections.GetOrCreateSectionForCommand( command );
            containingSection.AddCommand( command );
        }

        public Task RegisterCommandAsync ( TCommandGroup command )
        {
            return mDispatcherService.SendWorkAsync( () =>
            {
                RegisterCommand( command );
            }, DispatcherPriority.Normal );
        }

        public void UnregisterCommand ( TCommandGroup command )
        {
            // Same null-guarded removal as for plain commands, applied to a command group.
            var containingSection = mSections.TryGetSectionForCommand( command );
            if ( containingSection != null )
                containingSection.RemoveCommand( command );
        }

        public Task UnregisterCommandAsync ( TCommandGroup command )
        {
            return mDispatcherService.SendWorkAsync( () =>
            {
                UnregisterCommand( command );
            }, DispatcherPriority.Normal );
        }

        #endregion

        #endregion
    }
}
