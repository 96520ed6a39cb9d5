/*
 * Waits for the three workspace loading outcomes (root repositories, root tags and catalogued
 * items), each arriving on the message bus as a success or a failure event, and reacts once all
 * three have come in. The constructor subscribes six handlers. Each handler wraps its event in a
 * LoadState and passes it to AddState, which collects the states under a lock. When the third
 * state arrives, a failure in any of them shows an error dialog through the dispatcher; otherwise
 * a CataloguedDataFullyLoadedDomainEvent is published. Either way all six handlers are then
 * unsubscribed, so only the first complete set is ever acted on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Connecter.Extensibility;
using Connecter.Model;
using Connecter.Services;
using Repositories = Connecter.Model.Repositories;
using Tags = Connecter.Model.Tags;
using Items = Connecter.Model.Items;

namespace Connecter.ViewModels
{
    /// <summary>
    /// With the NonShared creation policy, MEF creates a separate instance of this component for
    /// each import instead of reusing one.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IApplicationComponent))]
    class WorkspaceLoadStateManager : ApplicationComponentBase
    {
        /// <summary>
        /// AddState counts states as they are received, not distinct kinds, so any three handler
        /// calls reach this number, including two outcomes of the same kind.
        /// </summary>
        private const int LoadStatesCount = 3;

        private readonly IDispatcherService mDispatcher;
        private readonly IMessageDialog mMessageDialog;

        /// <summary>
        /// Outcomes received so far, in arrival order; the list is also the lock object in
        /// AddState, so adding, checking and clearing happen as one step.
        /// </summary>
        private readonly List<LoadState> mLoadStates;

       

        [ImportingConstructor]
        public WorkspaceLoadStateManager(IDispatcherService dispatcher, IMessageDialog messageDialog)
        {
            mDispatcher = dispatcher;
            mMessageDialog = messageDialog;

            MessageBus.RegisterEventHandler<Repositories.RootRepositoriesLoaded>(OnRootRepositoriesLoadedDomainEventHandler);
            MessageBus.RegisterEventHandler<Repositories.RootRepositoriesLoadingFailed>(OnRootRepositoriesLoadingFailedDomainEventHandler);

            MessageBus.RegisterEventHandler<Tags.RootTagsLoaded>(OnRootTagsLoadedDomainEventHandler);
            MessageBus.RegisterEventHandler<Tags.RootTagsLoadingFailed>(OnRootTagsLoadingFailedDomainEventHandler);
            
            MessageBus.RegisterEventHandler<Items.CataloguedItemsLoaded>(OnCataloguedItemsLoadedDomainEventHandler);
            MessageBus.RegisterEventHandler<Items.CataloguedItemsLoadingFailed>(OnCataloguedItemsLoadingFailedDomainEventHandler);

            mLoadStates = new List<LoadState>();
        }


        /// <summary>
        /// Appends one outcome and, on the third, either reports the failures or announces full
        /// loading. The count check sits inside the lock, so the third arrival runs the completion
        /// logic exactly once.
        /// </summary>
        private void AddState(LoadState state)
        {
            lock(mLoadStates)
            {
                mLoadStates.Add(state);

                if (mLoadStates.Count == LoadStatesCount)
                {
                    try
                    {
                        // Materialised with ToArray so the same fixed set is tested for emptiness
                        // and then turned into the message.
                        var failedLoadStates = mLoadStates.Where(s => s.IsFailed).ToArray();

                        if (failedLoadStates.Any())
                        {
                            var message = BuildEerrorMessages(failedLoadStates);

                            // BeginInvoke queues the dialog on the dispatcher and returns at once,
                            // so AddState does not wait for the user while it still holds the
                            // lock.
                            mDispatcher.BeginInvoke(() => {
                                mMessageDialog.ShowError(message.ToString(),
                                                             "OK");
                            });
                        }
                        else
                        {
                            MessageBus.PublishEventAsync(new CataloguedDataFullyLoadedDomainEvent());
                        }

                        // Clearing resets the count, although the handlers are unsubscribed just
                        // below, so no further states should arrive.
                        mLoadStates.Clear();
                    }
                    finally
                    {
                        // Running in finally means the handlers are removed even if building the
                        // message or publishing throws, and a later event cannot start a second
                        // round.
                        MessageBus.UnregisterEventHandler<Repositories.RootRepositoriesLoaded>(OnRootRepositoriesLoadedDomainEventHandler);
                        MessageBus.UnregisterEventHandler<Repositories.RootRepositoriesLoadingFailed>(OnRootRepositoriesLoadingFailedDomainEventHandler);

                        MessageBus.UnregisterEventHandler<Tags.RootTagsLoaded>(OnRootTagsLoadedDomainEventHandler);
                        MessageBus.UnregisterEventHandler<Tags.RootTagsLoadingFailed>(OnRootTagsLoadingFailedDomainEventHandler);

                        MessageBus.UnregisterEventHandler<Items.CataloguedItemsLoaded>(OnCataloguedItemsLoadedDomainEventHandler);
                        MessageBus.UnregisterEventHandler<Items.CataloguedItemsLoadingFailed>(OnCataloguedItemsLoadingFailedDomainEventHandler);
                    }
                }
            }
        }

        /// <summary>
        /// Joins the failed kinds into one English list in arrival order, then adds fixed advice
        /// lines. Three failures give "Loading Tags, Files and Folders from the Workspace failed",
        /// two give "Loading Tags and Files ...", and one gives "Loading Files ...". Only the last
        /// item gets no separator, and only the second-to-last gets " and ".
        /// </summary>
        private static string BuildEerrorMessages(LoadState[] failedLoadStates)
        {
            var buffer = new StringBuilder("Loading ");
            
            for(int i = 0; i < failedLoadStates.Length; i++)
            {
                var currentState = failedLoadStates[i];
                
                if (i == failedLoadStates.Length - 1)
                {
                    buffer.Append(currentState.StateType);
                }
                else if (i == failedLoadStates.Length - 2)
                {
                    buffer.AppendFormat("{0} and ", currentState.StateType);
                }
                else
                {
                    buffer.AppendFormat("{0}, ", currentState.StateType);
                }
            }

            // AppendLine ends the first sentence with a line break; the advice lines below also
            // embed \n to split themselves over two lines.
            buffer.AppendLine(" from the Workspace failed");
            buffer.AppendLine();
            buffer.AppendLine("Restart Connecter to check if the problem still persists");
            buffer.AppendLine();
            buffer.AppendLine("If the problem persists, check if the Workspace is available,\nyou have access to it and is not corrupted");
            buffer.AppendLine();
            buffer.AppendLine("If the Workspace is fine, go to About -> Acount Connecter\nand click 'send feedback' button to report the problem");

            return buffer.ToString();
        }

        /// <summary>
        /// Each of the six handlers ignores its event except, for failures, the Exception, and maps
        /// the event to a state of the matching kind.
        /// </summary>
        private void OnRootRepositoriesLoadedDomainEventHandler(Repositories.RootRepositoriesLoaded evnt)
        {
            AddState(LoadState.Successful(StateType.RootRepositories));
        }

        private void OnRootRepositoriesLoadingFailedDomainEventHandler(Repositories.RootRepositoriesLoadingFailed evnt)
        {
            // The exception from the failure event marks the state as failed; LoadState treats a
            // null exception as success.
            AddState(LoadState.Failed(StateType.RootRepositories, evnt.Exception));
        }


        private void OnCataloguedItemsLoadedDomainEventHandler(Items.CataloguedItemsLoaded evnt)
        {
            AddState(LoadState.Successful(StateType.CataloguedItems));
        }

        private void OnCataloguedItemsLoadingFailedDomainEventHandler(Items.CataloguedItemsLoadingFailed evnt)
        {
            AddState(LoadState.Failed(StateType.CataloguedItems, evnt.Exception));
        }


        private void OnRootTagsLoadedDomainEventHandler(Tags.RootTagsLoaded evnt)
        {
            AddState(LoadState.Successful(StateType.Tags));
        }

        private void OnRootTagsLoadingFailedDomainEventHandler(Tags.RootTagsLoadingFailed evnt)
        {
            AddState(LoadState.Failed(StateType.Tags, evnt.Exception));
        }
        


        /// <summary>
        /// One loading outcome: a display name for the kind and the exception of a failure.
        /// IsFailed is derived only from whether Exception is non-null.
        /// </summary>
        private class LoadState
        {
            public static LoadState Successful(string type)
            {
                return new LoadState(type, null);
            }

            /// <summary>
            /// A null ex produces a state whose IsFailed is false, so it counts as a success.
            /// </summary>
            public static LoadState Failed(string type, Exception ex)
            {
                return new LoadState(type, ex);
            }


            public string StateType { get; private set; }

            public Exception Exception { get; private set; }

            public bool IsFailed { get { return Exception != null; } }



            private LoadState(string type, Exception ex)
            {
                StateType = type;

                Exception = ex;
            }
        }

        /// <summary>
        /// Display names placed into the error message. The kinds appear to the user as "Files" for
        /// catalogued items and "Folders" for root repositories.
        /// </summary>
        private static class StateType
        {
            public static string Tags = "Tags";
            public static string CataloguedItems = "Files";
            public static string RootRepositories = "Folders";
        }
    }
}
