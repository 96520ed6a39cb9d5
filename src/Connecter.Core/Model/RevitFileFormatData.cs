using System;

namespace Connecter.Model
{
    /// <summary>
    /// File fomrat data for Revit Architecture
    /// </summary>
    public class RevitFileFormatData : FileFormatData
    {
        private string mRevitVersion;

        /// <summary>
        /// Gets or sets the revit version
        /// </summary>
        public string RevitVersion
        {
            get
            {
                return mRevitVersion;
            }
            set
            {
                // Ordinal, case-sensitive comparison; null and null count as equal.
                if(string.Equals(mRevitVersion, value))
                {
                    return;
                }
                OnPropertyChanging(RevitFileFormatDataProperties.RevitVersion);
                mRevitVersion = value;
                SetProperty(RevitFileFormatDataProperties.RevitVersion, value);
                OnPropertyChanged(RevitFileFormatDataProperties.RevitVersion);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitFileFormatData"/> class.
        /// </summary>
        public RevitFileFormatData()
        {
            // Registers the key with a null value, so ContainsProperty reports true before any
            // version has been set.
            mRevitVersion = null;
            SetProperty(RevitFileFormatDataProperties.RevitVersion, null);
        }

    }
}
