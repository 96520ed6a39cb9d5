/*
 * Offers an Export Tags entry in the custom tools group that writes tags out through TagsExporter.
 * Run awaits ExportAsync and turns any exception into a log entry and an error dialog. When tags
 * are selected, a two-button dialog lets the user export the selection or a snapshot of the root
 * tags container. With no selection, the root snapshot is exported straight away. Each export
 * builds a fresh TagsExporter from the services given to the constructor.
 */
using Connecter.Extensibility;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Connecter.Extensibility.PluginAvailability;

namespace Connecter.Components.TagsExporter {
  internal class TagsExporterToolPlugin : ToolPluginBase {

    #region fields
    private readonly IFileSystem mFileSystem;
    private readonly IItemsManager mItemsManager;
    private readonly IMessageDialog mMessageDialog;
    private readonly IMultiButtonDialog mMultiButtonDialog;
    private readonly IFileBrowserDialog mFileBrowserDialog;
    private readonly IRootTagsContainer mRootTagsContainer;
    private readonly ICurrentStateService mCurrentStateService;
    private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;
    #endregion

    #region constructors
    /// <summary>
    /// The base call fixes the caption, Enabled availability, the CustomTools group and the highest
    /// possible priority.
    /// </summary>
    public TagsExporterToolPlugin(IFileSystem fileSystem,
                                  IItemsManager itemsManager,
                                  IMessageDialog messageDialog,
                                  IMultiButtonDialog multiButtonDialog,
                                  IFileBrowserDialog fileBrowserDialog,
                                  IRootTagsContainer rootTagsContainer,
                                  ICurrentStateService currentStateService,
                                  ILoadingDialogPresenterService loadingDialogPresenter)
      : base("Export Tags",
             Enabled,
             ToolPluginGroups.CustomTools,
             double.MaxValue) {

      mFileSystem = fileSystem;
      mItemsManager = itemsManager;
      mMessageDialog = messageDialog;
      mMultiButtonDialog = multiButtonDialog;
      mFileBrowserDialog = fileBrowserDialog;
      mRootTagsContainer = rootTagsContainer;
      mCurrentStateService = currentStateService;
      mLoadingDialogPresenter = loadingDialogPresenter;
    }
    #endregion

    #region methods
    /// <summary>
    /// Async void because it overrides the base Run. The try/catch keeps exceptions from
    /// ExportAsync from escaping and shows a generic error instead.
    /// </summary>
    public override async void Run() {
      try {
        await ExportAsync()
                    .ConfigureAwait(false);
      } catch (Exception ex) {
        Log.Error(ex, "Error while running tools");
        mMessageDialog.ShowErrorAsync("Error occured");
      }
    }

    private async Task ExportAsync() {
      // The selection is read when Run is invoked, not when a dialog button is clicked.
      if (mCurrentStateService.TagsSelection.HasSelectedTags) {
        var buttonOptions = new MultiButtonDialogOptions {
          Caption = "Export Tags",
          CloseOnButtonClick = true
        };

        // Each button starts its export through a lambda. CloseOnButtonClick closes the dialog as
        // soon as either button is clicked.
        buttonOptions.AddButtons(new ButtonInfo("Export Selected Tags", () => ExportSelectedTagsOnlyAsync(), false),
                                 new ButtonInfo("Export All Tags", () => ExportAllTagsAsync(), false));

        await mMultiButtonDialog.ShowDialogAsync(buttonOptions)
                                .ConfigureAwait(false);
      } else {
        await ExportAllTagsAsync()
          .ConfigureAwait(false);
      }
    }

    private Task ExportAllTagsAsync() {
      // The snapshot is taken when this method is called, so tags changed later are not included
      // in this export.
      return ExportTags(mRootTagsContainer.GetSnapshot());
    }

    private Task ExportSelectedTagsOnlyAsync() {
      return ExportTags(mCurrentStateService.TagsSelection.SelectedTags);
    }

    /// <summary>
    /// A new exporter for every call means no state carries over from one export to the next,
    /// whichever path started it.
    /// </summary>
    private Task ExportTags(IEnumerable<ITag> tags) {
      var exporter = new TagsExporter(mFileSystem,
                                      mItemsManager,
                                      mFileBrowserDialog,
                                      mLoadingDialogPresenter);
      return exporter.ExportTagsAsync(tags);
    }
    #endregion
  }
}
