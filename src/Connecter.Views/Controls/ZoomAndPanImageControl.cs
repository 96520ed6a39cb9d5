using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Connecter.Controls
{
    /// <summary>
    /// A <see cref="ZoomAndPanControl"/> whose content is an image of <see cref="ImageSource"/>,
    /// shown at its pixel size; <see cref="Image"/> is that image element, in whose space clicks
    /// are read as content points.
    /// </summary>
    public class ZoomAndPanImageControl : ZoomAndPanControl
    {
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ZoomAndPanImageControl),
                new PropertyMetadata(null, OnImageSourceChanged));

        public ZoomAndPanImageControl()
        {
            Image = new Image { Stretch = Stretch.None };
            RenderOptions.SetBitmapScalingMode(Image, BitmapScalingMode.HighQuality);
            Content = Image;
        }

        public Image Image { get; private set; }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomAndPanImageControl)d).Image.Source = (ImageSource)e.NewValue;
        }
    }
}
