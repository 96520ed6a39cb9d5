/*
 * Declares what a lightbox view model exposes on top of the drop handling it inherits. It has six
 * Initialize overloads, one per kind of preview source: an object with previews, a generic, file
 * or archive-entry sequence, a single file path, or bitmap data. It also covers moving to a
 * preview by index, building context-menu data and handling key presses.
 */
using System.Windows;
using System.Windows.Input;
using Connecter.Common;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Components.Lightbox;
using Connecter.Components.MaterialBuilder;

namespace Connecter.ViewModels.Lightbox
{
  public interface ILightboxViewModel : IDropHandlingViewModel
  {
    bool                    CanOpenAssetContextMenu                                           { get; }

    void                    Initialize(IContainsPreviews obj);
    void                    Initialize(ILightboxSequence sequence);
    void                    Initialize(FilePath filePath);
    void                    Initialize(BitmapFromFileData bitmapData);
    void                    Initialize(LightboxFilesSequence sequence);
    void                    Initialize(LightboxArchiveEntriesSequence sequence);

    bool                    MoveCurrentPreviewTo(int index);

    ItemsContextMenuCommandsData          GetContextMenuCommandsData(ItemsContextMenuCommandExecutionContext executionContext);
    bool                                  OnKeyDown(KeyEventArgs e);
  }
}
