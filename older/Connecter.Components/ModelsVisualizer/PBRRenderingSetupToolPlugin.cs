/*
 * Adds a tool that lets the user view, set or remove a custom HDR file path kept in the PBR
 * rendering parameter set. Run opens a three-button dialog. Each handler loads the set through the
 * settings provider, edits the CustomHDRFilePath entry and saves the set back under
 * PBRSceneRendererBase.PBRRenderingSettingsParamSetGuid. Initialize prepares that provider.
 * Exceptions in Run and in the set and remove handlers are logged instead of rethrown.
 */
using Connecter.Extensibility;
using Connecter.Services;
using System;
using System.ComponentModel.Composition;

namespace Connecter.Model.ModelsVisualizer
{
    internal class PBRRenderingSetupToolPlugin : ToolPluginBase
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly IFileBrowserDialog mFileBrowserDialog;
        private readonly IMultiButtonDialog mMultiButtonDialog;
        private readonly IModelVisualizerSettingsProvider mModelRenderingSettingsProvider;

        /// <summary>
        /// Dependencies arrive through MEF composition; the base constructor gives the tool its
        /// caption and availability All.
        /// </summary>
        [ImportingConstructor]
        public PBRRenderingSetupToolPlugin(IMessageDialog messageDialog, IFileBrowserDialog fileBrowserDialog, IMultiButtonDialog multiButtonDialog, IModelVisualizerSettingsProvider modelRenderingSettingsProvider) : base("PBR settings", ToolPluginAvailability.All)
        {
            mMessageDialog = messageDialog;
            mFileBrowserDialog = fileBrowserDialog;
            mMultiButtonDialog = multiButtonDialog;
            mModelRenderingSettingsProvider = modelRenderingSettingsProvider;
        }

        public override  ToolPluginInitResult Initialize()
        {
            mModelRenderingSettingsProvider.Initialize();
            return ToolPluginInitResult.Ok;
        }

        public override void Run()
        {
            try
            {
                mMultiButtonDialog.Caption = "PBR settings";

                mMultiButtonDialog.SetButtons(new IButtonInfo[]
                {
                    new ButtonInfo("View Custom HDR", ViewCustomHDRAction),
                    new ButtonInfo("Set Custom HDR", SetCustomHDRAction),
                    new ButtonInfo("Remove Custom HDR", RemoveCustomHDRAction)
                });

                // The returned task is not awaited, so Run returns while the dialog is still open,
                // and the catch only sees exceptions thrown before this call returns.
                mMultiButtonDialog.ShowDialogAsync();
            }
            catch (Exception e)
            {
                sybelio.Diagnostics.Log.Error(e, "Error while running tool");
            }
        }

        /// <summary>
        /// The placeholder text is shown when the key is absent, including when no parameter set
        /// was ever saved, because GetParamSet then returns an empty set.
        /// </summary>
        private void ViewCustomHDRAction()
        {
            string path = "Custom HDR is not set";

            var paramSet = GetParamSet();
            if (paramSet.Exists("CustomHDRFilePath"))
            {
                path = paramSet.GetString("CustomHDRFilePath");
            }
            mMessageDialog.ShowInfoAsync(path);
        }

        /// <summary>
        /// The button dialog closes before the file browser opens; only an OK result writes a path,
        /// so cancelling leaves the stored value as it was.
        /// </summary>
        private async void SetCustomHDRAction()
        {
            try
            {
                mMultiButtonDialog.Close();
                var result = await mFileBrowserDialog.ShowDialogAsync();
                if (result == BrowserDialogResult.OK)
                {
                    var filePath = mFileBrowserDialog.FileName;
                    SetHDRFilePath(filePath);
                }
            }
            catch (Exception e)
            {
                sybelio.Diagnostics.Log.Error(e, "Error while setting custom HDR");
            }
        }

        /// <summary>
        /// When no set was saved yet, a new empty set is created and saved here.
        /// </summary>
        private void RemoveCustomHDRAction()
        {
            try
            {
                mMultiButtonDialog.Close();
                var paramSet = GetParamSet();
                paramSet.Remove("CustomHDRFilePath");
                SaveParamSet(paramSet);
            }
            catch (Exception e)
            {
                sybelio.Diagnostics.Log.Error(e, "Error while removing custom HDR");
            }
        }

        /// <summary>
        /// Read-modify-write: the other entries of the stored set are carried through, and only
        /// CustomHDRFilePath is written.
        /// </summary>
        private void SetHDRFilePath(string filePath)
        {
            var paramSet = GetParamSet();
            paramSet.SetString("CustomHDRFilePath", filePath);
            SaveParamSet(paramSet);
        }

        /// <summary>
        /// Falls back to a new ParameterSet when the provider returns null, so callers never handle
        /// null; such a set exists only in memory until SaveParamSet stores it.
        /// </summary>
        private ParameterSet GetParamSet()
        {
            var paramSet = mModelRenderingSettingsProvider.GetParameterSet(PBRSceneRendererBase.PBRRenderingSettingsParamSetGuid);
            if (paramSet == null)
            {
                paramSet = new ParameterSet();
            }
            return paramSet;
        }

        private void SaveParamSet(ParameterSet paramSet)
        {
            mModelRenderingSettingsProvider.SaveParameterSet(PBRSceneRendererBase.PBRRenderingSettingsParamSetGuid, paramSet);
        }
    }
}
