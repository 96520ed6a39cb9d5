/*
 * Lets the user recolor one or more repository folders from a context menu. Execute checks the
 * UpdateRepositoryColor permission, then sends a SelectColorMessage through the mediator. The
 * message is prefilled with a color and an apply-to-subfolders flag derived from the selected
 * repositories, and carries two callbacks. Both callbacks lead into TryUpdateColors, which writes
 * the new colors through the repositories manager. Before writing, it asks at most once whether to
 * override colors already set on subfolders. A single selection and a multiple selection take
 * separate paths, both when reading the current values and when writing new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Connecter;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
  internal class ChangeColorOfRepositoriesMenuAction
  {
    const string ColorSelectorTitle = "SELECT FOLDER COLOR";
    const string ApplyToSubfolderOptionName = "Apply to sub-folders";

    readonly IMessageDialog mMessageDialog;
    readonly IMessageMediator mMessageMediator;
    readonly IPermissionsManager mPermissionsManager;
    readonly IRepositoriesManager mRepositoriesManager;
    readonly ChangeColorOfRepositoriesMenuActionParams mParams;

    public ChangeColorOfRepositoriesMenuAction(
      IMessageDialog messageDialog,
      IMessageMediator messageMediator,
      IPermissionsManager permissionsManager,
      IRepositoriesManager repositoriesManager,
      ChangeColorOfRepositoriesMenuActionParams prms)
    {
      mMessageDialog = messageDialog;
      mMessageMediator = messageMediator;
      mPermissionsManager = permissionsManager;
      mRepositoriesManager = repositoriesManager;
      mParams = prms;
    }

    public void Execute()
    {
      if (HasPermissions())
      {
        ChangeColor();
        return;
      }

      mMessageDialog.ShowErrorAsync("You don't have permissions to perform this action");
    }

    bool HasPermissions()
    {
      return mPermissionsManager.HasPermissionsFor(RepositoryPermissions.UpdateRepositoryColor);
    }

    void ChangeColor()
    {
      var colorSelectorData = GetColorSelectorData();
      // The initial color argument may be null, which happens only for a multiple selection whose
      // folders show different colors.
      var colorSelectorMessage = new SelectColorMessage(
        ColorSelectorTitle,
        ApplyToSubfolderOptionName,
        mRepositoriesManager.DefaultRepositoryColor,
        colorSelectorData.Item1,
        colorSelectorData.Item2,
        OnColorSelected, 
        OnApplyToSubfoldersChanged,
        null);
      mMessageMediator.SendMessage(colorSelectorMessage);
    }

    void OnColorSelected(Color selectedColor, bool applyToSubfolders)
    {
      // A picked color goes to every folder, but folders with a color of their own keep their own
      // apply-on-subfolders flag; this applies only when several folders are selected.
      TryUpdateColors(selectedColor, applyToSubfolders, false, true);
    }

    void OnApplyToSubfoldersChanged(Color? selectedColor, bool applyToSubfolders)
    {
      // Toggling the checkbox keeps each folder's existing color and sets only the flag; folders
      // without a color get the picker color or the default.
      TryUpdateColors(selectedColor, applyToSubfolders, true, false);
    }

    Tuple<Color?, bool> GetColorSelectorData()
    {
      if (mParams.Repositories.Count == 1)
      {
        return GetSignleRepositoryColorSelectorValue(mParams.Repositories.First());
      }

      return GetMultipleRepositoriesColorSelectorValue();
    }

    Tuple<Color?, bool> GetSignleRepositoryColorSelectorValue(IRepository repository)
    {
      var applyToSubfolders = false;
      var selectedColor = mRepositoriesManager.DefaultRepositoryColor;

      // A folder's own color wins. Otherwise it shows the color inherited from a parent whose
      // color applies to subfolders, but the flag stays false because it belongs to the parent.
      if (repository.Color != null)
      {
        var color = repository.Color;
        selectedColor = color.Color;
        applyToSubfolders = color.ApplyOnSubfolders;
      }
      else
      {
        var parentColor = repository.GetParentColorWithApplyOnSuboflders();
        if (parentColor != null)
        {
          selectedColor = parentColor.Color;
        }
      }

      return Tuple.Create((Color?) selectedColor, applyToSubfolders);
    }

    Tuple<Color?, bool> GetMultipleRepositoriesColorSelectorValue()
    {
      // Seeded from the first folder, which the loop then compares with itself. Example: red, red,
      // blue gives a null color, and flags true, false give false. Once either value is cleared it
      // never comes back.
      var previousValue = GetSignleRepositoryColorSelectorValue(mParams.Repositories.First());
      Color? selectedColor = previousValue.Item1;
      bool applyToSubfolders = previousValue.Item2;

      foreach (var repository in mParams.Repositories)
      {
        previousValue = GetSignleRepositoryColorSelectorValue(repository);
        
        if (!previousValue.Item1.HasValue || !previousValue.Item1.Equals(selectedColor))
        {
          selectedColor = null;
        }

        if (previousValue.Item2 != applyToSubfolders)
        {
          applyToSubfolders = false;
        }
      }

      return Tuple.Create(selectedColor, applyToSubfolders);
    }

    /// <summary>
    /// async void lets the picker callbacks fire without waiting, so every exception must be caught
    /// here. After ConfigureAwait(false), the catch block may run off the UI thread.
    /// </summary>
    async void TryUpdateColors(Color? selectedColor, bool applyToSubfolders, bool preserveColor, bool preserveApplyToSubfoldersValue)
    {
      try
      {
        await UpdateColorsAsync(selectedColor, applyToSubfolders, preserveColor, preserveApplyToSubfoldersValue)
          .ConfigureAwait(false);
      }
      catch (Exception e)
      {
        Log.Error(e, "exception while trying to change color for repository");
        mMessageDialog.ShowErrorAsync(e, "Cloud not change color of folder\nSomething whent very wrong...");
      }
    }

    async Task UpdateColorsAsync(Color? selectedColor, bool applyToSubfolders, bool preserveColor,
      bool preserveApplyToSubfoldersValue)
    {
      // The single path ignores both preserve flags and writes the picker's color and flag as
      // given, using the default color when the color is null.
      if (mParams.Repositories.Count == 1)
      {
        await UpdateSingleRepositoryColorAsync(mParams.Repositories.First(), selectedColor, applyToSubfolders);
        return;
      }

      await UpdateMultipleRepositoriesColor(selectedColor, applyToSubfolders, preserveColor,
        preserveApplyToSubfoldersValue);
    }

    async Task UpdateSingleRepositoryColorAsync(IRepository repository, Color? selectedColor, bool applyToSubfolders)
    {
      var finalColor = selectedColor ?? mRepositoriesManager.DefaultRepositoryColor;
      var repositoryColor = new RepositoryColor(finalColor, applyToSubfolders);
      var removeColorFromChildren = false;

      // The question is asked only when the color is set to spread to subfolders and some child
      // already has a color.
      if (repositoryColor.ApplyOnSubfolders)
      {
        bool hasChildrenWithColor = await mRepositoriesManager.HasChildrenWithAssignedColorAsync(repository);
        
        if (hasChildrenWithColor)
        {
          var result = mMessageDialog.ShowQuestion(
            "One or more subfolders already have assigned color.\n\nWould you like to override using the current color?",
            "Override", "Cancel", false, "Cancel");

          // Any answer other than Yes keeps the children's colors, but the folder's own update
          // still goes ahead.
          removeColorFromChildren = result == MessageDialogResult.Yes;
        }
      }

      await mRepositoriesManager.UpdateRepositoryColorAsync(repository, repositoryColor, removeColorFromChildren);
    }

    private async Task UpdateMultipleRepositoriesColor(Color? selectedColor, bool applyToSubfolders,
      bool preserveColor, bool preserveApplyToSubfoldersValue)
    {
      // One answer is gathered before any write and then applies to every selected folder.
      var shouldRemoveColorFromChildren = await ShouldRemoveColorFromChildrenAsync(applyToSubfolders);
      var updatingTasks = new List<Task>();

      // Shorter paths, so parents before their children, are started first. The updates are not
      // awaited one by one, so they run together.
      foreach (var repository in mParams.Repositories.OrderBy(r => r.DirectoryPath.Length))
      {
        var currentRepository = repository;
        var finalColor = GetFinalRepositoryColor(currentRepository, selectedColor, applyToSubfolders, preserveColor,
          preserveApplyToSubfoldersValue);

        var updateTask = mRepositoriesManager.UpdateRepositoryColorAsync(currentRepository, finalColor, shouldRemoveColorFromChildren);
        // The failure is logged here, and the same task is still awaited by WhenAll, so it also
        // reaches the error dialog in TryUpdateColors.
        updateTask
          .ContinueOnDefaultContext()
          .OnError(ex => Log.Error(ex, "Error while updating repository color"));

        updatingTasks.Add(updateTask);
      }

      await Task.WhenAll(updatingTasks);
    }

    RepositoryColor GetFinalRepositoryColor(IRepository repo, Color? selectedColor, bool applyToSubfolders,
      bool preserveColor, bool preserveApplyToSubfoldersValue)
    {
      var finalColor = new Color();
      bool finalApplyToSubfolders = false;
      RepositoryColor finalRepoColor = null;

      // Example: with preserveApplyToSubfoldersValue set, a folder colored red with the flag true
      // keeps true even when the picker says false.
      if (preserveApplyToSubfoldersValue && repo.Color != null)
      {
        finalApplyToSubfolders = repo.Color.ApplyOnSubfolders;
      }
      else
      {
        finalApplyToSubfolders = applyToSubfolders;
      }

      if (preserveColor && repo.Color != null)
      {
        finalColor = repo.Color.Color;
      }
      else
      {
        // Reached for folders without a color of their own even when preserveColor is set; a
        // picker with no color falls back to the default color.
        finalColor = selectedColor ?? mRepositoriesManager.DefaultRepositoryColor;
      }

      finalRepoColor = new RepositoryColor(finalColor, finalApplyToSubfolders);

      return finalRepoColor;
    }

    async Task<bool> ShouldRemoveColorFromChildrenAsync(bool applyToSubfolders)
    {
      // Stops at the first folder with colored children and asks a single question for the whole
      // selection.
      if (!applyToSubfolders)
      {
        return false;
      }

      foreach (var repo in mParams.Repositories)
      {
        bool hasChildrenWithColor = await mRepositoriesManager.HasChildrenWithAssignedColorAsync(repo);
        if (hasChildrenWithColor)
        {
          var result = mMessageDialog.ShowQuestion(
            "One or more folders have subfolders with assigned color.\n\nWould you like to override using the current color?",
            "Override", "Cancel", false, "Cancel");

          return result == MessageDialogResult.Yes;
        }
      }

      return false;
    }
  }
}
