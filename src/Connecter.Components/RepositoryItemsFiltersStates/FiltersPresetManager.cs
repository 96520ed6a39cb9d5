/*
 * Saves the current item filter states as a JSON attribute on a repository, optionally forcing
 * them onto its subfolders. SaveItemAttributesActionParams carries the repository, the subfolder
 * flag and the filter states into SaveItemAttributesAction. When subfolders are included,
 * ExecuteAsync first checks whether any child already has saved filters and asks the user before
 * overriding them. Only after that check does UpdateItemsFilterStatesAsync serialize and write the
 * attribute. All awaits use ConfigureAwait(false), so continuations do not return to the calling
 * context.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;
using Connecter.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Components.RepositoryItemsFiltersStates
{
  /// <summary>
  /// Properties are set only in the constructor, so a params object cannot change after it is
  /// built.
  /// </summary>
  class SaveItemAttributesActionParams
  {
    public IRepository Repository { get; private set; }

    public bool ApplyOnSubfolders { get; private set; }

    public IEnumerable<ItemsFilterState> ItemsFiltersStates { get; private set; }

    public SaveItemAttributesActionParams(IRepository repository, bool applyOnSubfolder, IEnumerable<ItemsFilterState> filterStates)
    {
      Repository = repository;
      ApplyOnSubfolders = applyOnSubfolder;
      ItemsFiltersStates = filterStates;
    }
  }

  class SaveItemAttributesAction
  {
    private readonly IMessageDialog mMessageDialog;
    private readonly IRepositoriesManager mRepositoriesManager;
    private readonly CancellationToken mCancellation;

    private readonly SaveItemAttributesActionParams mParams;

    public SaveItemAttributesAction(IRepositoriesManager repositoriesManager, IMessageDialog messageDialog, CancellationToken cancellation, SaveItemAttributesActionParams prms)
    {
      mRepositoriesManager = repositoriesManager;
      mMessageDialog = messageDialog;

      mParams = prms;

      mCancellation = cancellation;
    }

    public async Task ExecuteAsync()
    {
      if (mParams.ApplyOnSubfolders)
      {
        var hasSubfoldersWithFilterAttributes = await mRepositoriesManager.HasChildrenWithAttributeAsync(mParams.Repository, RepositoryAttributeKeys.ItemsFiltersStates, false).ConfigureAwait(false);

        // Cancellation is checked only at this point, after the subfolder lookup; the question and
        // the write below never check it.
        if (mCancellation.IsCancellationRequested) return;

        if (hasSubfoldersWithFilterAttributes)
        {
          var shouldOverride = await 
            mMessageDialog.ShowQuestionAsync("One or more subfolders already have saved filters.\nWould you like to override using the current filtering?", "Override", "Cancel").ConfigureAwait(false);

          // Button2 is "Cancel", so the method returns without writing any attribute.
          if (shouldOverride == MessageDialogResult.Button2) return;
        }
      }

      // Reached when subfolders are excluded, when no subfolder has saved filters, or when the
      // user chose Override.
      await UpdateItemsFilterStatesAsync().ConfigureAwait(false);
    }

    private async Task UpdateItemsFilterStatesAsync()
    {
      // The subfolder flag is stored inside the serialized state as well as being used to pick the
      // update option.
      var filtersStatesCollection = new ItemsFilterStates(mParams.ApplyOnSubfolders, mParams.ItemsFiltersStates);
      var jsonString = ItemsFilterStatesSerializer.Serialize(filtersStatesCollection);
      // ForceLowerLevels is used when subfolders are included, which is why existing subfolder
      // filters are confirmed first; otherwise Simple is used.
      var updateOption = mParams.ApplyOnSubfolders ? RepositoryAttributeUpdateOptions.ForceLowerLevels : RepositoryAttributeUpdateOptions.Simple;
      await mRepositoriesManager.AddOrUpdateAttributeAsync(mParams.Repository, RepositoryAttributeKeys.ItemsFiltersStates, jsonString, updateOption).ConfigureAwait(false);
    }
  }
}
