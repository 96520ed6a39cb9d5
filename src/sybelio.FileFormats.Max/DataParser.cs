/*
 * Turns free text read from a scene file into typed values: a substring search maps renderer text
 * to a MaxRenderer value, and the last word of a version string becomes a MaxFileVersion.
 * MaxFileVersion pairs the numeric version with a display name derived from it, and its shared
 * Empty instance is what TryParseVersion hands back whenever parsing fails. Both parsers are
 * static and keep no state.
 */
namespace Sybelio.FileFormats.Max
{
    using System;

    /// <summary>
    /// Specifies the renderer with which 3ds max will render this scene.
    /// </summary>
    public enum MaxRenderer
    {
        None,
        MentalRay,
        VRay,
        Maxwell,
        Corona,
        IRay,
        Scanline,
        Octane,
        Arion,
        Indigo,
        Brazil,
        FryRender,
        FinalRender,
        TheaRender,
        FStorm,
        Redshift
    }

    /// <summary>
    /// Immutable after construction: the public constructor derives Name from the number, and only
    /// Empty is built through the private constructor with its own values.
    /// </summary>
    public class MaxFileVersion
    {
        public static readonly MaxFileVersion Empty = new MaxFileVersion { Version = -1, Name = string.Empty };

        private static string GetVersionName(double ver)
        {
            // Example: 20.5 floors to 20, which is at least 10, so the name is 1998 + 20 = "2018";
            // 9.7 floors to 9 and stays "9".
            int rounded = Convert.ToInt32(Math.Floor(ver));
            return rounded < 10 ? rounded.ToString() : (1998 + rounded).ToString();
        }

        private MaxFileVersion() { }
        public MaxFileVersion(double version)
        {
            Version = version;
            Name = GetVersionName(version);
        }

        /// <summary>
        /// Compared by reference first, then by values, so a copy holding -1 and an empty name also
        /// counts as empty; new MaxFileVersion(-1) is not empty, because its derived Name is "-1".
        /// </summary>
        public bool IsEmpty => object.ReferenceEquals(this, Empty) || (Version == -1
            && string.IsNullOrEmpty(Name));

        public string Name { get; private set; }
        public double Version { get; private set; }
    }

    internal static class DataParser
    {
        /// <summary>
        /// Parses the renderer.
        /// </summary>
        /// <param name="rendererText">The renderer text.</param>
        /// <returns></returns>
        public static MaxRenderer ParseRenderer(string rendererText)
        {
            // The first match wins, so the order of these checks decides the result: "Mental Ray
            // with V-Ray" gives MentalRay. rendererText must not be null, because IndexOf is
            // called on it directly.
            if (rendererText.IndexOf("mental", StringComparison.CurrentCultureIgnoreCase) >= 0)
                return MaxRenderer.MentalRay;

            if (rendererText.IndexOf("v-ray", StringComparison.CurrentCultureIgnoreCase) >= 0
            || rendererText.IndexOf("vray", StringComparison.CurrentCultureIgnoreCase) >= 0)
                return MaxRenderer.VRay;

            if (rendererText.IndexOf("maxwell", StringComparison.CurrentCultureIgnoreCase) >= 0)
                return MaxRenderer.Maxwell;

            if (rendererText.IndexOf("corona", StringComparison.CurrentCultureIgnoreCase) >= 0)
                return MaxRenderer.Corona;

            if (rendererText.IndexOf("iray", StringComparison.CurrentCultureIgnoreCase) >= 0
              || rendererText.IndexOf("i-ray", StringComparison.CurrentCultureIgnoreCase) >= 0)
                return MaxRenderer.IRay;

            if (rendererText.IndexOf("scanline", StringComparison.CurrentCultureIgnoreCase) >= 0)
                return MaxRenderer.Scanline;

            if (rendererText.IndexOf("octane", StringComparison.CurrentCultureIgnoreCase) >= 0)
                return MaxRenderer.Octane;

            if (rendererText.IndexOf("arion", StringComparison.CurrentCultureIgnoreCase) >= 0)
                return MaxRenderer.Arion;

            if (rendererText.IndexOf("indigo", StringComparison.CurrentCultureIgnoreCase) >= 0)
                return MaxRenderer.Indigo;

            if (rendererText.IndexOf("brazil", StringComparison.CurrentCultureIgnoreCase) >= 0)
                return MaxRenderer.Brazil;

            if (rendererText.IndexOf("fryrender", StringComparison.CurrentCultureIgnoreCase) >= 0)
                return MaxRenderer.FryRender;

            // Any text containing "final" lands here unless an earlier check has already matched
            // it.
            if (rendererText.IndexOf("final", StringComparison.CurrentCultureIgnoreCase) >= 0)
                return MaxRenderer.FinalRender;

            if (rendererText.IndexOf("thea", StringComparison.CurrentCultureIgnoreCase) >= 0)
                return MaxRenderer.TheaRender;

            if (rendererText.IndexOf("fstorm", StringComparison.CurrentCultureIgnoreCase) >= 0)
                return MaxRenderer.FStorm;

            if (rendererText.IndexOf("redshift", StringComparison.CurrentCultureIgnoreCase) >= 0)
                return MaxRenderer.Redshift;
            // Text that matches none of the substrings, including an empty string, gives None.
            return MaxRenderer.None;
        }
        /// <summary>
        /// Parses the version.
        /// </summary>
        /// <param name="maxVersionText">The maxVersionText.</param>
        /// <param name="version">The version</param>
        /// <returns></returns>
        public static bool TryParseVersion(string maxVersionText, out MaxFileVersion version)
        {
            // Assigned first, so every false return leaves version as Empty.
            version = MaxFileVersion.Empty;
            if (string.IsNullOrEmpty(maxVersionText))
                return false;

            // Only the last space-separated word is parsed: "Version 20,00" gives "20,00", which
            // becomes "20.00" after the comma swap and then 20. A trailing space leaves an empty
            // last word, so parsing fails.
            string[] chars = maxVersionText.Split(' ');
            string s = chars[chars.Length - 1].Trim().Replace(",", ".");

            double v = 0;
            if (!double.TryParse(s, System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out v))
                return false;

            version = new MaxFileVersion(v);
            return true;
        }
    }
}
