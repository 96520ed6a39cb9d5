using Connecter.Model.BusinessObjects;
using System.Windows.Media;

namespace Connecter.Model.Tags
{
    /// <summary>
    /// Helper methods to retrieve the data required to display a tag.
    /// </summary>
    public static class ITagIconsProviderExtensions
    {
        static readonly SolidColorBrush msDefaultTagIconBrush;

        /// <summary>
        /// The default brush is built once and then handed to every tag that has no colour, so all
        /// such tags share one brush instance.
        /// </summary>
        static ITagIconsProviderExtensions()
        {
            msDefaultTagIconBrush = new SolidColorBrush( TagsSettings.DefaultTagColor );
        }

        /// <summary>
        /// Resolves the display data for the ITag parameter.
        /// </summary>
        public static TagDisplayDataResult ResolveDisplayData ( this IIconsProvider provider, ITag tag )
        {
            // A null tag, or null DisplayData, throws here. There is no guard for either.
            var tagDisplayData = tag.DisplayData;

            // Colour-less tags get the shared default brush. Changing that returned brush would
            // change every tag that uses it, unlike the fresh per-call brush used for coloured
            // tags.
            var color = tagDisplayData.Color != null ?
                new SolidColorBrush( tagDisplayData.Color.Color ) : msDefaultTagIconBrush;

            // An icon that is present but not assigned is treated the same as a missing icon.
            var iconGeometry = ( tagDisplayData.Icon != null && tagDisplayData.Icon.HasAssignedIcon ) ?
                provider.TryGetIconByID( tagDisplayData.Icon.IconID ) : provider.DefaultTagIcon;

            // An assigned ID the provider cannot resolve also falls back to the default icon. The
            // result can still be null if DefaultTagIcon is null.
            if ( iconGeometry == null )
                iconGeometry = provider.DefaultTagIcon;

            var viewModel = new TagDisplayDataResult
                (
                    iconGeometry,
                    color
                );

            return viewModel;
        }
    }

    /// <summary>
    /// Tag display data helper class.
    /// </summary>
    public class TagDisplayDataResult
    {
        /// <summary>
        /// Icon geometry to display for the tag.
        /// </summary>
        public readonly Geometry IconGeometry;

        /// <summary>
        /// Icon brush (fill color) to display for the tag.
        /// </summary>
        public readonly SolidColorBrush IconBrush;

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public TagDisplayDataResult ( Geometry iconGeometry, SolidColorBrush iconBrush )
        {
            IconGeometry = iconGeometry;
            IconBrush = iconBrush;
        }
    }
}
