using sybelio;

namespace Connecter
{
    /// <summary>
    /// Represents a value to constantly configure how a certain icon
    /// should be presented in the UI.
    /// 
    /// An application free icon configuration would be defined as follows:
    /// var iconConfig = new IconConfiguration("IconName", "Resource\path\to\resource", 16, 16);
    /// </summary>
    /// <remarks>
    /// The implementation of this class highly depends on whether
    /// or not the application will need other things e.g.:
    /// - properties types: strings may not be the best type to define
    ///     an icon configuration and would have to be extended with some 
    ///     value objects or the like
    /// - this is probably nor the cleanest solution
    /// </remarks>
    public class IconConfiguration : ValueObject<IconConfiguration>
    {
        /// <summary>
        /// Shared instance built with the private constructor, so every property keeps its default:
        /// a null resource name, zero width, height and offsets.
        /// </summary>
        public static readonly IconConfiguration Empty = new IconConfiguration();

        /// <summary>
        /// Creates an IconConfiguration that uses the same value for the icon's
        /// width and height.
        /// </summary>
        /// <param name="IconResourceName">Name of the icon resource.</param>
        /// <param name="size">The size value to be applied to width & height.</param>
        public static IconConfiguration WithUniformSize(string IconResourceName, double size,
            double canvasTop = 0, double canvasLeft = 0)
        {
            // Note the canvas arguments are passed by name, because the constructor's order is top
            // then left while this method's parameters follow the same order.
            return new IconConfiguration(IconResourceName, iconWidth: size, iconHeight: size,
                canvasLeft: canvasLeft, canvasTop: canvasTop);
        }

        /// <summary>
        /// Creates an IconConfiguration that will use the given icon until its
        /// actual width equals the height. 
        /// </summary>
        /// <param name="IconResourceName">Name of the icon resource.</param>
        /// <param name="height">The icon's height.</param>
        public static IconConfiguration WithDynamicWidth(string IconResourceName, double height,
            double canvasTop = 0, double canvasLeft = 0)
        {
            // NaN leaves the width unset so the UI can derive it; EqualsCore treats two NaN
            // widths as equal, so two such configurations compare equal.
            return new IconConfiguration(IconResourceName, iconWidth: double.NaN, iconHeight: height,
                canvasLeft: canvasLeft, canvasTop: canvasTop);
        }

        /// <summary>
        /// Creates an IconConfiguration that will use the given icon until its
        /// actual height equals the width. 
        /// </summary>
        /// <param name="IconResourceName">Name of the icon resource.</param>
        /// <param name="width">The icon's width.</param>
        public static IconConfiguration WithDynamicHeight(string IconResourceName, double width,
            double canvasTop = 0, double canvasLeft = 0)
        {
            // The height is NaN, so it is left for the UI to derive from the given width.
            return new IconConfiguration(IconResourceName, iconWidth: width, iconHeight: double.NaN,
                canvasLeft: canvasLeft, canvasTop: canvasTop);
        }

        public string IconResourceName { get; private set; }
        public double IconWidth { get; private set; }
        public double IconHeight { get; private set; }
        public double CanvasLeft { get; private set; }
        public double CanvasTop { get; private set; }

        /// <summary>
        /// Needed for various frameworks, which need to create
        /// an instance of the type and then populate its properties
        /// one by one. Deserialization is also using this to create an
        /// "empty" instance, so that it can call populate properties.
        /// </summary>
        private IconConfiguration()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IconConfiguration"/> class.
        /// </summary>
        /// <param name="IconResourceName">Name of the icon resource.</param>
        /// <param name="iconWidth">
        /// Width of the icon. 
        /// UI components for which this value is greater than ActualWidth will be stretched to ActualHeight.
        /// </param>
        /// <param name="iconHeight">
        /// Height of the icon.
        /// UI components for which this value is greater than ActualHeight will be stretched to ActualWidth.
        /// </param>
        public IconConfiguration(string iconResourceName, double iconWidth = double.NaN, double iconHeight = double.NaN,
            double canvasTop = 0, double canvasLeft = 0)
        {
            // Values are kept exactly as given: no null check and no range check, so NaN, negative
            // or zero sizes pass through.
            IconResourceName = iconResourceName;
            IconWidth = iconWidth;
            IconHeight = iconHeight;
            CanvasTop = canvasTop;
            CanvasLeft = canvasLeft;
        }

        /// <summary>
        /// Compares every field; a NaN width or height equals another NaN width or height.
        /// </summary>
        protected override bool EqualsCore(IconConfiguration other)
        {
            return IconWidth.Equals(other.IconWidth) && IconHeight.Equals(other.IconHeight)
                && CanvasLeft.Equals(other.CanvasLeft) && CanvasTop.Equals(other.CanvasTop)
                && string.Equals(IconResourceName, other.IconResourceName);
        }

        protected override int GetHashCodeCore()
        {
            // Unchecked so the multiply-by-397 steps wrap around instead of throwing when the
            // build checks overflow.
            unchecked
            {
                // The field order must stay the same here as in EqualsCore, so that equal values
                // always give equal hashes.
                int hashCode = IconWidth.GetHashCode();
                hashCode = (hashCode * 397) ^ IconHeight.GetHashCode();
                hashCode = (hashCode * 397) ^ CanvasLeft.GetHashCode();
                hashCode = (hashCode * 397) ^ CanvasTop.GetHashCode();
                // ReSharper disable once ConvertIfStatementToReturnStatement
                if (IconResourceName.IsNotNullOrEmpty())
                {
                    // A null or empty name is skipped, so a null name and an empty name hash
                    // alike; that is allowed because hash collisions are permitted.
                    hashCode = (hashCode * 397) ^ IconResourceName.GetHashCode();
                }
                return hashCode;
            }
        }
    }
}
