/*
 * Represents one PBR texture slot of the material builder and offers two commands, one to pick an
 * image file for the slot and one to clear it. Both commands pass the slot view model back to the
 * owning MaterialBuilderTabViewModel through ChangeTexture, with the chosen path or null, and the
 * parent forwards the change to its preview. The slot view model keeps no texture state of its
 * own.
 */
using System;
using System.Threading.Tasks;

using Connecter.Components.ModelsVisualizer;
using Connecter.IO;
using Connecter.Services;

using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.PreviewsPanel
{
    internal class MaterialBuilderMaterialSlotViewModel : BaseViewModel
    {
        private readonly MaterialBuilderTabViewModel mParent;
        private readonly IFileBrowserDialog mFileBrowserDialog;

        public IPbrMaterialSlot MaterialSlot { get; private set; }

        public string SlotName
        {
            get
            {
                // The name of the slot's enum value, used in the dialog title; Enum.GetName
                // returns null for a value that has no named member.
                return Enum.GetName(typeof (PbrTextureSlotType), MaterialSlot.SlotType);
            }
        }

        public DelegateCommand SelectTextureCommand { get; private set; }

        /// <summary>
        /// Because this is async void, an exception after the await would otherwise be rethrown on
        /// the synchronization context, so the catch swallows every exception from the dialog or
        /// from ChangeTexture.
        /// </summary>
        private async void SelectTextureAction()
        {
            try
            {
                var newTexturePath = await AslUserToSelectTexture();
                
                // An empty or null result means no file was chosen, so the slot is left unchanged.
                if (newTexturePath.IsNotNullOrEmpty())
                {
                    mParent.ChangeTexture(this, newTexturePath);
                }
            }
            catch 
            {
                //ignore cancel action.
            }
        }

        private Task<FilePath> AslUserToSelectTexture()
        {
            // The dialog title is built from SlotName, and the filter limits the choice to JPG,
            // PNG and BMP images.
            return mFileBrowserDialog.BrowseForFileAsync(string.Format("Select {0} texture", SlotName), 
                                new DialogFilesFilter("Images", FileExtensions.JPG, FileExtensions.PNG, FileExtensions.BMP));
        }

        public DelegateCommand RemoveTextureCommand { get; private set; }

        private void RemoveTextureAction()
        {
            try
            {
                // A null path asks the parent's preview to clear this slot's texture.
                mParent.ChangeTexture(this, null);
            }
            catch 
            {
            }
        }

        public MaterialBuilderMaterialSlotViewModel(MaterialBuilderTabViewModel parent, IFileBrowserDialog fileBrowserDialog, IPbrMaterialSlot materialSlot)
        {
            mParent = parent;
            mFileBrowserDialog = fileBrowserDialog;
            MaterialSlot = materialSlot;
          
            SelectTextureCommand = new DelegateCommand(SelectTextureAction);
            RemoveTextureCommand = new DelegateCommand(RemoveTextureAction);
        }
    }
}
