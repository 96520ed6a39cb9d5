/*
 * Holds the settings for showing image differences as bindable properties. Each property raises
 * PropertyChanged with its own name when set. The defaults are differences off, threshold 10,
 * overlay opacity 0.3 and an opaque yellow overlay colour.
 */
using System.Windows.Media;
using Connecter.ViewModels;

namespace Connecter.ViewModels.ImageDifferencesViewer
{
    internal class ShowDifferencesSettingsViewModel : BaseViewModel
    {
        #region Show Difference

        private bool mShowDifferences;
        public bool ShowDifferences
        {
            get
            {
                return mShowDifferences;
            }
            set
            {
                // An equal value returns early, so bindings get no notification for a value that
                // did not change.
                if (mShowDifferences == value) { return; }

                mShowDifferences = value;
                OnPropertyChanged("ShowDifferences");
            }
        }
        #endregion
        #region Threshold

        /// <summary>
        /// Being a byte, the threshold is limited to the range 0 to 255.
        /// </summary>
        private byte mThreshold = 10;
        public byte Threshold
        {
            get
            {
                return mThreshold;
            }
            set
            {
                if (mThreshold == value) { return; }

                mThreshold = value;
                OnPropertyChanged("Threshold");
            }
        }
        #endregion // Threshold
        #region Overlay

        /// <summary>
        /// Defaults to 0.3; the setter takes any double and does not check the range.
        /// </summary>
        private double mOpacity = 0.3;
        public double Opacity
        {
            get
            {
                return mOpacity;
            }
            set
            {
                if (mOpacity == value) { return; }

                mOpacity = value;
                OnPropertyChanged("Opacity");
            }
        }
        /// <summary>
        /// Alpha 255, red 255, green 255, blue 0 gives opaque yellow.
        /// </summary>
        private Color mColor = Color.FromArgb(255, 255, 255, 0);
        public Color Color
        {
            get
            {
                return mColor;
            }
            set
            {
                // Unlike the other setters this one has no equality check, so every set raises
                // PropertyChanged, even for the same colour.
                mColor = value;
                OnPropertyChanged("Color");
            }
        }
        #endregion // Overlay
    }
}
