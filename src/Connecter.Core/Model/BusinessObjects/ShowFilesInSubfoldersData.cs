using System;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// Whether a repository (folder) shows the files of its subfolders, and whether that applies
    /// to its subfolders too.
    /// </summary>
    public sealed class ShowFilesInSubfoldersData : IEquatable<ShowFilesInSubfoldersData>
    {
        public static readonly ShowFilesInSubfoldersData Disabled = new ShowFilesInSubfoldersData(false, false);

        public static readonly ShowFilesInSubfoldersData Enabled = new ShowFilesInSubfoldersData(true, false);

        public static readonly ShowFilesInSubfoldersData EnabledWithApplyOnChildren = new ShowFilesInSubfoldersData(true, true);

        public bool IsEnabled { get; private set; }

        public bool ApplyOnSubfolders { get; private set; }

        public ShowFilesInSubfoldersData(bool isEnabled, bool applyOnSubfolders)
        {
            IsEnabled = isEnabled;
            ApplyOnSubfolders = applyOnSubfolders;
        }

        public bool Equals(ShowFilesInSubfoldersData other) => other != null && IsEnabled == other.IsEnabled && ApplyOnSubfolders == other.ApplyOnSubfolders;

        public override bool Equals(object obj) => Equals(obj as ShowFilesInSubfoldersData);

        public override int GetHashCode() => (IsEnabled ? 2 : 0) | (ApplyOnSubfolders ? 1 : 0);
    }
}
