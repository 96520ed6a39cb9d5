/*
 * Lets the user edit the FreeImage thumbnail reader's image-processing settings in a four-field
 * text dialog. Execute fills the fields from the current
 * FreeImageThumbnailReader.ImageProcessingConfiguration and shows the dialog. Only on OK does it
 * rebuild a configuration from the fields and write it back. The four ITextField references are
 * taken from the options once, in the constructor, and both the fill step and the read step use
 * them.
 */
namespace Connecter.Model.FreeImageThumbnailReader
{
	using Connecter.Extensibility;
	using Connecter.Services;

	internal class ConfigureFreeImageAction
	{
		private readonly IMultiFieldTextInputDialog mMultiFieldTextInputDialog;
		private readonly MultiFieldTextInputDialogOptions mMultiFieldTextInputOptions;
		private readonly ITextField mGammaField;
		private readonly ITextField mContrastField;
		private readonly ITextField mBrightnessField;
		private readonly ITextField mToneMappingField;

		public ConfigureFreeImageAction(IMultiFieldTextInputDialog multiFieldTextInputDialog)
		{
			mMultiFieldTextInputDialog = multiFieldTextInputDialog;

			mMultiFieldTextInputOptions = new MultiFieldTextInputDialogOptions();
			MultiFieldTextInputDialogFieldsList fieldsList = mMultiFieldTextInputOptions.FieldsList;

			// Fields are bound by position: indexes 0 to 3 hold gamma, contrast, brightness and
			// tone mapping, and both update methods rely on that mapping.
			mGammaField = fieldsList.Fields[0];
			mContrastField = fieldsList.Fields[1];
			mBrightnessField = fieldsList.Fields[2];
			mToneMappingField = fieldsList.Fields[3];

			mGammaField.Caption = "Gamma";
			mGammaField.IsVisible = true;
			mContrastField.Caption = "Contrast (in % for example 20, -20 etc.)";
			mContrastField.IsVisible = true;
			mBrightnessField.Caption = "Brightness (in % for example 20, -20 etc.)";
			mBrightnessField.IsVisible = true;
			mToneMappingField.Caption = "Tone mapping (DRAGO or REINHARD or FATTAL)";
			mToneMappingField.IsVisible = true;
		}

		public void Execute()
		{
			UpdateFieldsFromConfiguration();

			DialogUserChoice userChoice = mMultiFieldTextInputDialog.ShowDialog(mMultiFieldTextInputOptions);
			if (userChoice == DialogUserChoice.OK)
			{
				UpdateConfigurationFromFields();
			}
		}

		private void UpdateFieldsFromConfiguration()
		{
			ImageProcessingConfiguration configuration = FreeImageThumbnailReader.ImageProcessingConfiguration;

			if (configuration.Gamma.HasValue)
			{
				// Invariant culture keeps '.' as the decimal point, matching how TryParseTextField
				// reads the text back, so a gamma of 2.2 shows as "2.2" on any locale.
				mGammaField.Text = configuration.Gamma.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			else
			{
				mGammaField.Text = string.Empty;
			}
			if (configuration.Contrast.HasValue)
			{
				mContrastField.Text = configuration.Contrast.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			else
			{
				mContrastField.Text = string.Empty;
			}
			if (configuration.Brightness.HasValue)
			{
				mBrightnessField.Text = configuration.Brightness.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			else
			{
				mBrightnessField.Text = string.Empty;
			}
			// When no tone mapping is set the field shows "DRAGO"; an enum value outside the three
			// cases leaves the field text as it was.
			if (configuration.ToneMapping == null)
			{
				mToneMappingField.Text = "DRAGO";
			}
			else
			{
				switch (configuration.ToneMapping.Value)
				{
					case FreeImageAPI.FREE_IMAGE_TMO.FITMO_DRAGO03:
						mToneMappingField.Text = "DRAGO";
						break;
					case FreeImageAPI.FREE_IMAGE_TMO.FITMO_REINHARD05:
						mToneMappingField.Text = "REINHARD";
						break;
					case FreeImageAPI.FREE_IMAGE_TMO.FITMO_FATTAL02:
						mToneMappingField.Text = "FATTAL";
						break;
				}
				
			}
		}

		private void UpdateConfigurationFromFields()
		{
			// Starts from ProcessingDisabled and adds only the settings whose field parses, so an
			// empty or unparsable field leaves that setting unset instead of keeping the old
			// value.
			ImageProcessingConfiguration configuration = ImageProcessingConfiguration.ProcessingDisabled;

			if (!mGammaField.Text.IsNullOrEmpty())
			{
				double gamma;
				if (TryParseTextField(mGammaField, out gamma))
				{
					configuration = configuration.WithGamma(gamma);
				}
			}

			if (!mContrastField.Text.IsNullOrEmpty())
			{
				double enhanceColors;
				if (TryParseTextField(mContrastField, out enhanceColors))
				{
					configuration = configuration.WithContrast(enhanceColors);
				}
			}

			if (!mBrightnessField.Text.IsNullOrEmpty())
			{
				double enhanceContrast;

				if (TryParseTextField(mBrightnessField, out enhanceContrast))
				{
					configuration = configuration.WithBrightness(enhanceContrast);
				}
			}
		
			if (!mToneMappingField.Text.IsNullOrEmpty())
			{
				// Matched by substring in the order drago, reinhard, fattal, so text naming more
				// than one takes the first match; text matching none leaves tone mapping unset.
				if (mToneMappingField.Text.Contains("drago", true))
				{
					configuration = configuration.WithToneMapping(FreeImageAPI.FREE_IMAGE_TMO.FITMO_DRAGO03);
				}
				else if (mToneMappingField.Text.Contains("reinhard", true))
				{
					configuration = configuration.WithToneMapping(FreeImageAPI.FREE_IMAGE_TMO.FITMO_REINHARD05);
				}
				else if (mToneMappingField.Text.Contains("fattal", true))
				{
					configuration = configuration.WithToneMapping(FreeImageAPI.FREE_IMAGE_TMO.FITMO_FATTAL02);
				}
			}

			FreeImageThumbnailReader.ImageProcessingConfiguration = configuration;
		}

		/// <summary>
		/// Parses the trimmed text with invariant culture, allowing only a sign and a decimal
		/// point: "-20" and " 1.5 " parse, while "1,5", "1e3" and "20%" fail.
		/// </summary>
		private bool TryParseTextField(ITextField field, out double gamma)
		{
			return double.TryParse(field.Text.Trim(),
								   System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture,
								   out gamma);
		}
	}

}
