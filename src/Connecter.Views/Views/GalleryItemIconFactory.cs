using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Connecter.ViewModels;

namespace Connecter.Views
{
    /// <summary>
    /// Creates the small icons drawn on gallery tiles.
    /// </summary>
    public class GalleryItemIconFactory
    {
        private const double VersionControlStatusIconSize = 8;

        /// <summary>
        /// A round status mark whose outline and interior come from
        /// ItemVersionControlVisualAppearanceService for the given status.
        /// </summary>
        public Path CreateVersionControlStatusIcon(GalleryItemVersionControlStatus versionControlStatus)
        {
            var radius = VersionControlStatusIconSize / 2;
            var path = new Path
            {
                Data = new EllipseGeometry(new Point(radius, radius), radius, radius),
                StrokeThickness = 1
            };

            ItemVersionControlVisualAppearanceService.FillVisualInfoInPath(versionControlStatus, path);

            return path;
        }
    }
}
