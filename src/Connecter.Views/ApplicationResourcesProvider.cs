/*
 * Looks up application-wide WPF resources by key and returns them either as a geometry icon or as
 * a color, through one shared MEF export.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;

namespace Connecter
{
    [Export(typeof(IApplicationResourcesProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ApplicationResourcesProvider : IApplicationResourcesProvider
    {
        public Geometry TryGetIconByID(string iconID)
        {
            return Application.Current.TryFindResource(iconID) as Geometry;
        }
        public Color? TryGetColorByID(string colorID)
        {
            var colorResource = Application.Current.TryFindResource(colorID);
            if (colorResource == null)
            {
                return null;
            }
            // A missing key gives null, but a resource that exists and is not a Color makes this
            // cast throw.
            return (Color)colorResource;
        }
    }
}
