/*
 * An image item in the multi-image viewer that builds context-menu command data for a given
 * execution context.
 */
using Connecter.Model.Items;


namespace Connecter.ViewModels.MultiImageViewer
{
  public interface IMultiImageViewerImageItemViewModel
  {
    ItemsContextMenuCommandsData    CreateContext                       (ItemsContextMenuCommandExecutionContext executionContext);
  }
}
