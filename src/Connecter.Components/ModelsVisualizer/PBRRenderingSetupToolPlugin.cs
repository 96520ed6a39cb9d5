/*
 * Offers a model-view tool that lets the user view, set or remove a custom HDR file path held by a
 * PBR settings provider. The dialogs and the visualizer settings provider arrive through the MEF
 * importing constructor, which wraps the latter in a PBRRenderingSettingsProvider. Initialize
 * prepares that provider. Run opens a three-button dialog whose buttons call the action methods,
 * which read or write the provider's CustomHDRFilePath. Run and the set and remove actions log
 * exceptions rather than passing them on.
 */
using System;
using System.ComponentModel.Composition;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.Components.ModelsVisualizer
{
    internal class PBRRenderingSetupToolPlugin : ToolPluginBase
    {
        
        private readonly IMessageDialog mMessageDialog;
        private readonly IFileBrowserDialog mFileBrowserDialog;
        private readonly IMultiButtonDialog mMultiButtonDialog;

        private readonly PBRRenderingSettingsProvider mSettingsProvider;

        [ImportingConstructor]
        public PBRRenderingSetupToolPlugin(IMessageDialog messageDialog, 
            IFileBrowserDialog fileBrowserDialog, 
            IMultiButtonDialog multiButtonDialog,
            IModelVisualizerSettingsProvider modelRenderingSettingsProvider)
            :base("(INT) PBR settings", ToolPluginAvailability.ModelView, double.MaxValue)
        {
            mMessageDialog = messageDialog;
            mFileBrowserDialog = fileBrowserDialog;
            mMultiButtonDialog = multiButtonDialog;

            // The plugin builds its own provider around the imported settings provider; all three
            // actions go through this instance.
            mSettingsProvider = new PBRRenderingSettingsProvider(modelRenderingSettingsProvider);
        }

        
        public override ToolPluginInitResult Initialize()
        {
            mSettingsProvider.Initialize();
            return ToolPluginInitResult.Success;
        }

        public override void Run()
        {
            try
            {
                var options = new MultiButtonDialogOptions
                {
                    Caption = "PBR settings"
                };

                options.SetButtons(new ButtonInfo("View Custom HDR", ViewCustomHDRAction, false), 
                    new ButtonInfo("Set Custom HDR", SetCustomHDRAction, true), 
                    new ButtonInfo("Remove Custom HDR", RemoveCustomHDRAction, true));

                // Not awaited, so Run returns once the dialog is requested; the chosen button's
                // action runs later.
                mMultiButtonDialog.ShowDialogAsync(options);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while running tool");
            }
        }

        private void ViewCustomHDRAction()
        {
            var customHdrPath = mSettingsProvider.CustomHDRFilePath;
            // A null or empty path shows a fixed notice instead of the full path.
            var message = customHdrPath.IsNullOrEmpty() ? "Custom HDR is not set" : customHdrPath.FullPath;
            mMessageDialog.ShowInfoAsync(message);
        }

        /// <summary>
        /// As an async void method it cannot be awaited by its caller, so its own catch is the only
        /// place its errors are handled.
        /// </summary>
        private async void SetCustomHDRAction()
        {
            try
            {
                var path = await mFileBrowserDialog.BrowseForFileAsync("select file");
                // A null or empty result leaves the current setting unchanged.
                if (path.IsNotNullOrEmpty())
                {
                    mSettingsProvider.CustomHDRFilePath = path;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while setting custom HDR");
            }
        }

        private void RemoveCustomHDRAction()
        {
            try
            {
                // Clears the setting by storing FilePath.Empty rather than null.
                mSettingsProvider.CustomHDRFilePath = FilePath.Empty;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while removing custom HDR");
            }
        }

    }
}
