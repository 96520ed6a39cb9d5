namespace Connecter.Components.Integration.MaxIntegration
{
  #region --- using ---

  using System;
  using System.ComponentModel.Composition;
  using System.Linq;
  using System.Threading.Tasks;
  using Connecter.IO;
  using Connecter.Model;
  using Connecter.Model.BusinessObjects;
  using Connecter.Model.Items;
  using Connecter.Services;
  using sybelio.Diagnostics;

  #endregion //--- using ---

  /// <summary>
  /// Command to trigger the generation of Previews for 3dsMax Created Materials
  /// </summary>
  internal class GeneratePreviewItemsContextMenuCommand : ItemsContextMenuCommandBase
  {
    #region --- constants ---

    private const string Title = "(INT) Generate previews from 3ds Max";

    #endregion //--- constants ---

    private readonly IMessageDialog mMessageDialog;
    private readonly IMatFilesManager mMatFilesManager;
    private readonly IItemPreviewsManager mItemPreviewsManager;

    /// <summary>
    /// Gets the identifier of the command.
    /// </summary>
    public override string ID
    {
      get
      {
        return this.GetType()
          .Name;
      }
    }

    /// <summary>
    /// Gets the priority for ordering this command within its context menu group.
    /// </summary>
    public override Double OrderingPriority
    {
      get
      {
        // Largest possible Double, so no other command can report a higher ordering priority than
        // this one.
        return Double.MaxValue;
      }
    }

    /// <summary>
    /// Gets the type of the command.
    /// </summary>
    public override ItemsContextMenuCommandType CommandType
    {
      get
      {
        return ItemsContextMenuCommandType.ExternalOperations;
      }
    }

    /// <summary>
    /// MEF builds the command through this constructor and supplies the three services from the
    /// composition container.
    /// </summary>
    [ImportingConstructor]
    public GeneratePreviewItemsContextMenuCommand(IMessageDialog messageDialog, IMatFilesManager matFilesManager, IItemPreviewsManager itemPreviewsManager)
    {
      this.mMessageDialog = messageDialog;
      this.mMatFilesManager = matFilesManager;
      this.mItemPreviewsManager = itemPreviewsManager;
    }

    /// <summary>
    /// Gets the status of the command in a given context.
    /// </summary>
    /// <param name="ctx">The context in which the command is being executed.</param>
    /// <returns>Status cant be null.</returns>
    public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
    {
      // The internal-features switch is checked before the extension, so the command stays hidden
      // for every file type while it is off.
      if (!InternalFeaturesState.AreInternalFeaturesEnabled)
      {
        return CommandStatus.NotAvailable;
      }

      if (ctx.Target.Item.FilePath
        .FileExtension
        .IsMat())
      {
        return CommandStatus.Enabled(GeneratePreviewItemsContextMenuCommand.Title);
      }

      return CommandStatus.NotAvailable;
    }

    /// <summary>
    /// Executes an implementation specific action.
    /// </summary>
    /// <param name="ctx">The context in which the command is being executed.</param>
    protected override async void OnExecute(ItemsContextMenuCommandContext ctx)
    {
      // Only the first selected item is processed. Any further selected items are ignored.
      IBaseItem materialItem = ctx.SelectedItems
                .First()
                .Result;

      try
      {
        // ConfigureAwait(false) lets the code after this await continue off the caller's context,
        // so the dialog and preview calls below may run on a thread-pool thread.
        GeneratePreviewsResult result = await this.mMatFilesManager.GeneratePreviewsAsync(materialItem.FilePath, materialItem.DirectoryPath)
                .ConfigureAwait(false);

        // A reported failure shows its own message and leaves the item's previews unchanged. Only
        // thrown exceptions reach the catch block.
        if (result.HasFailed)
        {
          this.mMessageDialog.ShowErrorAsync(result.Error.Message);
          return;
        }

        await this.mItemPreviewsManager.AddCustomImagePreviewsAsync(materialItem, result.PreviewPaths, ImageStorageMode.StoreFullSizePreview, HidePreviewsOptions.Hide)
                                .ConfigureAwait(false);
      }
      catch (Exception e)
      {
        Log.Error(e, "Error while sending message");
        this.mMessageDialog.ShowErrorAsync("Sending message failed");
      }
    }
  }
}
