/*
 * Shows a three-field dialog for gamma, contrast and brightness, and stores what the user enters
 * in the static ImageProcessingConfiguration of FreeImageThumbnailReader, which that reader
 * applies when tone mapping. Initialize must run first, because it binds the first three dialog
 * fields, sets their captions and registers Ctrl+E. After that, both Run and the shortcut go
 * through Show. Show copies the current configuration into the fields, opens the dialog and, only
 * on OK, rebuilds the configuration from the field texts.
 */
using System.ComponentModel.Composition;
using System.Globalization;
using System.Windows.Input;
using Connecter.Extensibility;
using Connecter.Input;
using Connecter.Services;

namespace Connecter.Model
{
    class FreeImageConfigurationToolPlugin : ToolPluginBase
    {
        /// <summary>
        /// Taken from the shared dialog's field list in Initialize, so it is null until Initialize
        /// has run.
        /// </summary>
        private ITextField mGammaField;
        private ITextField mContrastField;
        private ITextField mBrightnessField;
        private readonly IKeyboardService mKeyboardService;
        private readonly IMultiFieldTextInputDialog mMultiFieldTextInputDialog;

        [ImportingConstructor]
        public FreeImageConfigurationToolPlugin(IKeyboardService keyboardService, 
                                            IMultiFieldTextInputDialog multiFieldTextInputDialog)
            : base("EXR Configurator (Ctrl + E)", ToolPluginAvailability.Always)
        {
            mKeyboardService = keyboardService;
            mMultiFieldTextInputDialog = multiFieldTextInputDialog;
        }

        public override ToolPluginInitResult Initialize()
        {
            // Assumes the dialog exposes at least three fields; the index order decides which
            // field stands for gamma, contrast and brightness.
            mGammaField = mMultiFieldTextInputDialog.Fields[0];
            mContrastField = mMultiFieldTextInputDialog.Fields[1];
            mBrightnessField = mMultiFieldTextInputDialog.Fields[2];

            mGammaField.Caption = "Gamma";
            mGammaField.IsVisible = true;

            mContrastField.Caption = "Contrast (in % for example 20, -20 etc.)";
            mContrastField.IsVisible = true;

            mBrightnessField.Caption = "Brightness (in % for example 20, -20 etc.)";
            mBrightnessField.IsVisible = true;

            // The handler opens the same dialog as Run, so the shortcut and the tool entry behave
            // the same way.
            mKeyboardService.RegisterHandler(Key.E, ModifierKeys.Control, OnShowKeyCombinationHandler);

            return ToolPluginInitResult.Success;
        }

        public override void Run()
        {
            Show();
        }

        private void Show()
        {
            // Refreshing before showing discards edits left over from an earlier cancelled dialog,
            // since Cancel leaves the field texts as typed.
            UpdateFieldsFromConfiguration();

            var result = mMultiFieldTextInputDialog.ShowDialog();

            if (result == TextInputDialogResult.OK)
            {
                UpdateConfigurationFromFields();
            }
        }

        private void UpdateFieldsFromConfiguration()
        {
            var configuration = FreeImageThumbnailReader.ImageProcessingConfiguration;

            // A null setting shows as an empty field, which UpdateConfigurationFromFields then
            // reads back as null, so a round trip keeps it unset.
            if (configuration.Gamma != null)
            {
                // The value is formatted with the invariant culture to match how the fields are
                // parsed on OK.
                mGammaField.Text = configuration.Gamma.Value.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                mGammaField.Text = string.Empty;
            }
            
            if (configuration.Contrast != null)
            {
                mContrastField.Text = configuration.Contrast.Value.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                mContrastField.Text = string.Empty;
            }

            if (configuration.Brightness != null)
            {
                mBrightnessField.Text = configuration.Brightness.Value.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                mBrightnessField.Text = string.Empty;
            }
        }

        private void UpdateConfigurationFromFields()
        {
            // Starting from ProcessingDisabled means a cleared field turns that adjustment off
            // rather than keeping its previous value.
            var configuration = ImageProcessingConfiguration.ProcessingDisabled;

            if (!mGammaField.Text.IsNullOrEmpty())
            {
                double gamma;
                // Text that fails to parse is dropped without notice: with gamma "abc" and
                // contrast "20", the result has only Contrast set to 20.
                if (TryParseTextField(mGammaField, out gamma))
                {
                    configuration = configuration.WithGamma(gamma);
                }   
            }

            if (!mContrastField.Text.IsNullOrEmpty())
            {
                double contrast;
                if (TryParseTextField(mContrastField, out contrast))
                {
                    configuration = configuration.WithContrast(contrast);
                }
            }

            if (!mBrightnessField.Text.IsNullOrEmpty())
            {
                double brightness;
                if (TryParseTextField(mBrightnessField, out brightness))
                {
                    configuration = configuration.WithBrightness(brightness);
                }
            }

            // The reader's configuration is replaced with one reference assignment, not updated
            // field by field.
            FreeImageThumbnailReader.ImageProcessingConfiguration = configuration;
        }

        private bool TryParseTextField(ITextField field, out double gamma)
        {
            // Only a leading sign and a decimal point are allowed, read with the invariant culture
            // after trimming. So "-20" and " 1.5 " parse, while "1,5", "1e2" and "1,000" return
            // false.
            return double.TryParse(field.Text.Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out gamma);
        }

        private void OnShowKeyCombinationHandler()
        {
            Show();
        }
    }
}
