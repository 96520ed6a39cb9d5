/*
 * Reads and writes the PBR settings as named entries in a single parameter set that is stored
 * under a fixed Guid. Each getter loads the set again, and each setter loads it, changes one entry
 * and saves the whole set back. If no set has been stored yet, an empty one is used, so every
 * getter returns its empty value.
 */
using Connecter.Common;
using Connecter.IO;
using System;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Connecter.Components.ModelsVisualizer
{
    internal class PBRRenderingSettingsProvider
    {
        #region Const fields

        /// <summary>
        /// The key that sets these settings apart from other parameter sets in the same store.
        /// </summary>
        public static readonly Guid PBRRenderingSettingsParamSetGuid = 
            Guid.Parse("98E8F3A5-36E5-48D3-B0F6-8EF30077F2D2");

        #endregion

        #region Fields

        private readonly IModelVisualizerSettingsProvider mModelRenderingSettingsProvider;

        #endregion

        #region Properties

        public Color? BackgroundColor
        {
            get
            {
                DataSet paramSet = GetParamSet();
                return TryGetBackgroundColor(paramSet);
            }
            set
            {
                DataSet paramSet = GetParamSet();
                // Color.ToString gives a hex string such as #FF242424, which
                // ColorConverter.ConvertFromString parses back when the value is read.
                paramSet.SetString("BackgroundColor", value.ToString());
                SaveParamSet(paramSet);
            }
        }

        public float? CameraFOV
        {
            get
            {
                DataSet paramSet = GetParamSet();
                return TryGetCameraFOV(paramSet);
            }
            set
            {
                DataSet paramSet = GetParamSet();
                // The value must not be null, because .Value on a null float? throws
                // InvalidOperationException.
                paramSet.SetFloat("CameraFOV", value.Value);
                SaveParamSet(paramSet);
            }
        }

        public FilePath CustomHDRFilePath
        {
            get
            {
                DataSet paramSet = GetParamSet();
                return TryGetCustomHDRFilePath(paramSet);
            }
            set
            {
                DataSet paramSet = GetParamSet();
                // Clearing the path removes the entry rather than storing an empty string, so the
                // getter then returns FilePath.Empty.
                if (value.IsNullOrEmpty())
                {
                    paramSet.Remove("CustomHDRFilePath");
                }
                else
                {
                    paramSet.SetString("CustomHDRFilePath", value.FullPath);
                }
                
                SaveParamSet(paramSet);
            }
        }

        #endregion

        #region Constructors

        public PBRRenderingSettingsProvider(IModelVisualizerSettingsProvider settingsProvider)
        {
            mModelRenderingSettingsProvider = settingsProvider;
        }

        #endregion

        #region Public methods

        public void Initialize()
        {
            mModelRenderingSettingsProvider.Initialize();
        }

        public PBRRenderingSettings GetSettings()
        {
            DataSet paramSet = GetParamSet();

            return new PBRRenderingSettings()
            {
                CameraFOV = TryGetCameraFOV(paramSet),
                BackgroundColor = TryGetBackgroundColor(paramSet),
                CustomHDRFilePath = TryGetCustomHDRFilePath(paramSet)
            };
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A missing set gives a fresh empty DataSet, so reads find no entries and writes create
        /// the set on save.
        /// </summary>
        private DataSet GetParamSet()
        {
            DataSet paramSet = mModelRenderingSettingsProvider.GetParameterSet(PBRRenderingSettingsParamSetGuid);
            if (paramSet == null)
            {
                paramSet = new DataSet();
            }

            return paramSet;
        }

        private void SaveParamSet(DataSet paramSet)
        {
            mModelRenderingSettingsProvider.SaveParameterSet(PBRRenderingSettingsParamSetGuid, paramSet);
        }

        private static float? TryGetCameraFOV(DataSet paramSet)
        {
            if (paramSet.Exists("CameraFOV"))
            {
                return paramSet.GetFloat("CameraFOV");
            }

            return null;
        }

        private static Color? TryGetBackgroundColor(DataSet paramSet)
        {
            if (paramSet.Exists("BackgroundColor"))
            {
                // Parses the string written by the BackgroundColor setter.
                return (Color)ColorConverter.ConvertFromString(paramSet.GetString("BackgroundColor"));
            }

            return null;
        }

        private static FilePath TryGetCustomHDRFilePath(DataSet paramSet)
        {
            if (paramSet.Exists("CustomHDRFilePath"))
            {
                // Missing entries return FilePath.Empty rather than null, which is what
                // PBRRenderingSettingsManager tests with IsNullOrEmpty.
                return paramSet.GetString("CustomHDRFilePath").ToFilePath();
            }

            return FilePath.Empty;
        }

        #endregion
    }
}
