/*
 * Deletes one dynamic subset from the workspace store and then from the in-memory container.
 * ExecuteAsync awaits a SaveChanges workspace command that looks up the entity by the subset's ID
 * and deletes it. Only after that command completes does it remove the subset from the container.
 */
using System;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.DynamicSubsets
{
    class DeleteDynamicSubsetAction
    {
        private readonly DynamicSubsetsContainer mDynamicSubsetsContainer;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly DeleteDynamicSubsetActionParams mParams;

        /// <summary>
        /// Shortcut to the subset held by the params object; the command callback reads its ID from
        /// here.
        /// </summary>
        private DynamicSubset DynamicSubset
        {
            get { return mParams.DynamicSubset; }
        }

        public DeleteDynamicSubsetAction(DynamicSubsetsContainer dynamicSubsetsContainer,
                                         IWorkspaceServiceProvider workspaceServiceProvider,
                                         DeleteDynamicSubsetActionParams @params)
        {
            mDynamicSubsetsContainer = dynamicSubsetsContainer;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mParams = @params;
        }

        public async Task ExecuteAsync()
        {
            // The store is updated first. If the command throws, Remove is never reached, so the
            // container still holds the subset and stays in step with what is stored.
            await DeleteSubsetFromWorkspaceAsync().ConfigureAwait(false);

            mDynamicSubsetsContainer.Remove(DynamicSubset);
        }

        private Task DeleteSubsetFromWorkspaceAsync()
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges,
                                                                        ctx =>
                                                                        {
                                                                            DynamicSubsetEntity dynamicSubsetEntity
                                                                                = ctx
                                                                                    .DynamicSubsetsDataProvider().GetByID
                                                                                    (DynamicSubset.ID);

                                                                            // An ID with no stored entity is skipped, so the
                                                                            // command still completes and ExecuteAsync goes on
                                                                            // to remove the subset from the container.
                                                                            if (dynamicSubsetEntity != null)
                                                                            {
                                                                                ctx.DynamicSubsetsDataProvider().Delete
                                                                                    (dynamicSubsetEntity);
                                                                            }
                                                                        });
        }

    }

    /// <summary>
    /// Carries the subset to delete, set once in the constructor.
    /// </summary>
    class DeleteDynamicSubsetActionParams
    {
        public DynamicSubset DynamicSubset { get; private set; }

        public DeleteDynamicSubsetActionParams(DynamicSubset dynamicSubset)
        {
            DynamicSubset = dynamicSubset;
        }
    }
}
