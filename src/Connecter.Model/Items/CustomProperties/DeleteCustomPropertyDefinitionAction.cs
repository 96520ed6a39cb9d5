/*
 * Deletes a custom property definition inside one committed concurrent transaction. First the
 * stored definition entity is deleted through a workspace command that saves changes. Then the
 * definition is dropped from the in-memory definitions container. Finally every instance that uses
 * it is removed from each catalogued item.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.CustomProperties {
  internal class DeleteCustomPropertyDefinitionAction {
    private readonly ITransactionManager mTransactionManager;
    private readonly ICataloguedItemsContainer mCataloguedItemsContainer;
    private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
    private readonly CustomPropertyDefinitionsContainer mCustomPropertyDefinitionsContainer;
    private readonly DeleteCustomPropertyDefinitionActionParams mParams;

    public DeleteCustomPropertyDefinitionAction(
      ITransactionManager transactionManager, ICataloguedItemsContainer cataloguedItemsContainer,
      IWorkspaceServiceProvider workspaceServiceProvider,
      CustomPropertyDefinitionsContainer customPropertyDefinitionsContainer,
      DeleteCustomPropertyDefinitionActionParams prms) {
      mTransactionManager = transactionManager;
      mCataloguedItemsContainer = cataloguedItemsContainer;
      mWorkspaceServiceProvider = workspaceServiceProvider;
      mCustomPropertyDefinitionsContainer = customPropertyDefinitionsContainer;
      mParams = prms;
    }

    public async Task ExecuteAsync() {
      // The workspace deletion is awaited first, so if it throws, neither the container nor any
      // item is changed; the transaction handle is passed down so item removals join this
      // transaction.
      await mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.Commit, async tx => {
        await RemoveDefinitionFromWorkspaceAsync().ConfigureAwait(false);
        mCustomPropertyDefinitionsContainer.Remove(mParams.Definition);
        RevmoePropertiesFromItems(tx);
      });
    }

    private Task RemoveDefinitionFromWorkspaceAsync() {
      return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges,
        ctx => {
          // The entity is looked up by the definition's ID, and if none is stored, nothing is
          // deleted and no error is raised.
          var entity = ctx.CustomPropertyDefinitionsDataProvider().GetByID(mParams.Definition.ID);
          if (entity != null)
            ctx.CustomPropertyDefinitionsDataProvider().Delete(entity);
        });
    }

    private void RevmoePropertiesFromItems(ITransaction tx) {
      foreach (BaseItem baseItem in mCataloguedItemsContainer.EnumerateItems()) {
        var itemCustomProperties =
          baseItem.CustomProperties.Where(p => p.Definition == mParams.Definition).ToArray();
        foreach (var instance in itemCustomProperties) {
          baseItem.RemoveCustomProperty(tx, instance);
        }
      }
    }
  }
}
