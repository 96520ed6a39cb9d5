/*
 * Maps a gallery item's version control status to an icon for use as a binding converter in
 * markup, with the icon built by the gallery item view's icon factory. The MarkupConverter base
 * gets its instance from InitConverterInstance.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Connecter.ViewModels;
using sybelio.Markup.Converters;

namespace Connecter.Markup.Converters
{
    public class VersionControlStatusToIconConverter : MarkupConverter
    {
        protected override IValueConverter InitConverterInstance()
        {
            return new VersionControlStatusToIconConverter();
        }

        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast fails on null or on a value of another type, so the binding source
            // must be this enum.
            GalleryItemVersionControlStatus versionControlStatus = (GalleryItemVersionControlStatus) value;
            // NotVersioned yields no icon. Every other status gets an icon from the factory.
            if (versionControlStatus == GalleryItemVersionControlStatus.NotVersioned)
                return null;
            return Connecter.Views.GalleryItemView.IconFactory.CreateVersionControlStatusIcon(versionControlStatus);
        }

        protected override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This converter is one-way only.
            throw new NotSupportedException();
        }
    }
}
