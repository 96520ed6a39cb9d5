using System.IO;

namespace Sybelio.FileFormats.Ies.Properties
{
    /// <summary>
    /// The resources this assembly embeds: the IES viewer program that renders the previews.
    /// </summary>
    internal static class Resources
    {
        private const string IESviewer350ResourceName = "Sybelio.FileFormats.Ies.Resources.IESviewer350.exe";

        internal static byte[] IESviewer350
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream(IESviewer350ResourceName))
                {
                    if (stream == null)
                        return null;

                    using (var memoryStream = new MemoryStream())
                    {
                        stream.CopyTo(memoryStream);
                        return memoryStream.ToArray();
                    }
                }
            }
        }
    }
}
