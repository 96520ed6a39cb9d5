using System;
using System.Windows.Media;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// Colour given to a repository (folder) and whether its subfolders take it too.
    /// </summary>
    public sealed class RepositoryColor : IEquatable<RepositoryColor>
    {
        public Color Color { get; private set; }

        public bool ApplyOnSubfolders { get; private set; }

        public RepositoryColor(Color color, bool applyOnSubfolders)
        {
            Color = color;
            ApplyOnSubfolders = applyOnSubfolders;
        }

        public bool Equals(RepositoryColor other) => other != null && Color == other.Color && ApplyOnSubfolders == other.ApplyOnSubfolders;

        public override bool Equals(object obj) => Equals(obj as RepositoryColor);

        public override int GetHashCode() => Color.GetHashCode() ^ ApplyOnSubfolders.GetHashCode();
    }
}
