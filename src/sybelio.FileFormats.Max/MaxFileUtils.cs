/*
 * Translates between free-form renderer descriptions and two-letter renderer codes.
 * GetRendererShortName searches the description for known keywords, ignoring case, and returns the
 * matching code. GetRendererFullName turns a code back into a display name. Both return an empty
 * string for input they don't recognize, and every code the first method can return has an entry
 * in the second.
 */
using System;

namespace Sybelio.FileFormats.Max
{
    public static class MaxFileUtils
    {
        /// <summary>
        /// The first keyword found wins, so input that names several renderers takes the earliest
        /// branch. For example, "mental ray + vray" gives "MR". A null argument throws, because
        /// IndexOf is called on it directly.
        /// </summary>
        public static string GetRendererShortName(string assignedRenderer)
        {
            // Returned unchanged when no keyword matches.
            string rendererName = string.Empty;
            // Matching uses the current culture's case rules, so the same text could compare
            // differently under another culture setting.
            if (assignedRenderer.IndexOf("mental", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                rendererName = "MR";
            }
            else if (assignedRenderer.IndexOf("v-ray", StringComparison.CurrentCultureIgnoreCase) >= 0
                || assignedRenderer.IndexOf("vray", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                // Both the hyphenated and unhyphenated spellings map to the same code.
                rendererName = "VR";
            }
            else if (assignedRenderer.IndexOf("maxwell", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                rendererName = "MW";
            }
            else if (assignedRenderer.IndexOf("corona", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                rendererName = "CO";
            }
            else if (assignedRenderer.IndexOf("iray", StringComparison.CurrentCultureIgnoreCase) >= 0
                || assignedRenderer.IndexOf("i-ray", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                // As with V-Ray, both spellings are accepted.
                rendererName = "IR";
            }
            else if (assignedRenderer.IndexOf("scanline", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                rendererName = "SC";
            }
            else if (assignedRenderer.IndexOf("octane", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                rendererName = "OC";
            }
            else if (assignedRenderer.IndexOf("arion", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                rendererName = "AR";
            }
            else if (assignedRenderer.IndexOf("indigo", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                rendererName = "IN";
            }
            else if (assignedRenderer.IndexOf("brazil", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                rendererName = "BR";
            }
            else if (assignedRenderer.IndexOf("fryrender", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                rendererName = "FR";
            }
            else if (assignedRenderer.IndexOf("final", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                // "final" is a broad keyword, but it only applies after every earlier keyword has
                // failed to match.
                rendererName = "FI";
            }
            else if (assignedRenderer.IndexOf("thea", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                rendererName = "TH";
            }
            else if (assignedRenderer.IndexOf("fstorm", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                rendererName = "FS";
            }
            return rendererName;
        }

        public static string GetRendererFullName(string rendrerShortName)
        {
            // The comparison is exact and case-sensitive, so "vr" or " VR" fall through to the
            // default.
            switch (rendrerShortName)
            {
                case "VR":
                    return "V-Ray";
                case "MR":
                    return "Mental Ray";
                case "MW":
                    return "Maxwell";
                case "CO":
                    return "Corona";
                case "IR":
                    return "Iray";
                case "IN":
                    return "Indigo";
                case "BR":
                    return "Brazil";
                case "SC":
                    return "Scanline";
                case "FR":
                    return "Fryrender";
                case "FI":
                    return "Final Render";
                case "OC":
                    return "Octane";
                case "AR":
                    return "Arion";
                case "TH":
                    return "Thea Render";
                case "FS":
                    return "FStorm";
                default:
                    // Unknown codes map to an empty string, and so does the empty string that
                    // GetRendererShortName returns when nothing matches.
                    return "";
            }
        }
    }
}
