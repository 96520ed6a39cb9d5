/*
 * Contract for the tile viewer's view model. It is initialized from one FileContentSource, takes
 * key presses through OnKeyDown, and offers a context-menu command context for a given execution
 * context.
 */
using System.Diagnostics.Contracts;
using System.Windows.Input;

using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.ViewModels.TileViewer
{
  public interface ITileViewerViewModel
  {
    void                                Initialize                    (FileContentSource contentSource);

    bool                                OnKeyDown                     (KeyEventArgs e);
    ItemsContextMenuCommandContext      TryGetContextMenuCommandContext   (ItemsContextMenuCommandExecutionContext executionContext);
  }
}
