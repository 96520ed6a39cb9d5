using System.Linq;

namespace Connecter.Model
{
    /// <summary>
    /// Extensions for <see cref="FileFormatData"/> instances
    /// </summary>
    public static class FileFormatDataExtensions
    {
        /// <summary>
        /// Checks if the file format data is <c>null</c> or <see cref="FileFormatData.Empty"/>
        /// </summary>
        public static bool IsNullOrEmpty(this FileFormatData fileFormatData)
        {
            // Checks for the shared Empty instance; any other FileFormatData with no properties is
            // not treated as empty.
            return fileFormatData == null || fileFormatData == FileFormatData.Empty;
        }

        /// <summary>
        /// Checks if the file format data is not <c>null</c> or <see cref="FileFormatData.Empty"/>
        /// </summary>
        public static bool IsNotNullOrEmpty(this FileFormatData fileFormatData)
        {
            return !IsNullOrEmpty(fileFormatData);
        }

        /// <summary>
        /// Tries to get the renderer from file format data and returns true, if such property exists, false otherwise
        /// </summary>
        public static bool TryGetRenderer(this FileFormatData fileFormatData, out RendererInfo rendererInfo)
        {
            // Throws NullReferenceException when fileFormatData is null. A stored value that is
            // not a RendererInfo throws InvalidCastException, and an entry stored as null gives
            // true with null.
            return fileFormatData.TryGetPropertyValue(ModelFileFormatDataProperties.Renderer, out rendererInfo);
        }
    }
}
