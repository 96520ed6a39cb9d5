using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Connecter.Model
{
    /// <summary>
    /// contains known renderers in Connecter
    /// </summary>
    public static class Renderers
    {
        /// <summary>
        /// Gets all renderers in Connecter
        /// </summary>
        public static IReadOnlyList<RendererInfo> AllRenderers { get { return mRenderers; } }

        /// <summary>
        /// Gets the renderer info for the internal renderer
        /// </summary>
        public static readonly RendererInfo None;

        /// <summary>
        /// Gets the renderer info for an unknown renderer
        /// </summary>
        public static readonly RendererInfo Unknown;

        /// <summary>
        /// Gets the renderer info for the v-ray renderer
        /// </summary>
        public static readonly RendererInfo VRay;

        /// <summary>
        /// Gets the renderer info for the mental ray render
        /// </summary>
        public static readonly RendererInfo MentalRay;

        /// <summary>
        /// Gets the renderer info for the maxwell renderer
        /// </summary>
        public static readonly RendererInfo Maxwell;

        /// <summary>
        /// Gets the renderer info for the corona renderer
        /// </summary>
        public static readonly RendererInfo Corona;

        /// <summary>
        /// Gets the renderer info for the iRay rendrerer
        /// </summary>
        public static readonly RendererInfo IRay;

        /// <summary>
        /// Gets the renderer info for the indigo renderer
        /// </summary>
        public static readonly RendererInfo Indigo;

        /// <summary>
        /// Gets the renderer info for the brazil render
        /// </summary>
        public static readonly RendererInfo Brazil;

        /// <summary>
        /// Gets the renderer info for the scanline renderer
        /// </summary>
        public static readonly RendererInfo Scanline;

        /// <summary>
        /// Gets the renderer info for the fry renderer
        /// </summary>
        public static readonly RendererInfo Fryrender;

        /// <summary>
        /// Gets the renderer info for the final render renderer
        /// </summary>
        public static readonly RendererInfo FinalRender;

        /// <summary>
        /// Gets the renderer info for the octane renderer
        /// </summary>
        public static readonly RendererInfo Octane;

        /// <summary>
        /// Gets the renderer info for the arion renderer
        /// </summary>
        public static readonly RendererInfo Arion;

        /// <summary>
        /// Gets the renderer info for the thea render
        /// </summary>
        public static readonly RendererInfo TheaRender;

        /// <summary>
        /// Gets the renderer info for the fStorm renderer
        /// </summary>
        public static readonly RendererInfo FStorm;

        /// <summary>
        /// Gets the renderer info for the cineman renderer
        /// </summary>
        public static readonly RendererInfo Cineman;

        /// <summary>
        /// Gets the render info for the ProRenderer renderer (bundled with Autodesk Revit)
        /// </summary>
        public static readonly RendererInfo ProRenderer;

        /// <summary>
        /// Gets the renderer info for the redshift renderer
        /// </summary>
        public static readonly RendererInfo Redshift;

        /// <summary>
        /// Gets the renderer info for the arnold renderer
        /// </summary>
        public static readonly RendererInfo Arnold;

        /// <summary>
        /// Gets the renderer info for cinema 4d <c>Standard</c>
        /// </summary>
        public static readonly RendererInfo C4dStandard;

        /// <summary>
        /// Gets the renderer info for cinema 4d <c>Software</c>
        /// </summary>
        public static readonly RendererInfo C4dSoftware;

        /// <summary>
        /// Gets the renderer info for cinema 4d <c>Hardware</c>
        /// </summary>
        public static readonly RendererInfo C4dHardware;

        /// <summary>
        /// Gets the renderer info for cinema 4d <c>Physical</c>
        /// </summary>
        public static readonly RendererInfo C4dPhysical;

        

        private static readonly ImmutableArray<RendererInfo> mRenderers;
        private static readonly ImmutableDictionary<string, RendererInfo> mRendererAliasRenderInfoDictionary;

        static Renderers()
        {
            // None and Unknown are left out of mRenderers, so lookups by name or initials never
            // return them; a miss comes back as None.
            None = new RendererInfo(string.Empty, string.Empty);
            Unknown = new RendererInfo("Unknown", string.Empty);

            VRay = new RendererInfo("V-Ray", "VR");
            MentalRay = new RendererInfo("Mental Ray", "MR");
            Maxwell = new RendererInfo("Maxwell", "MW");
            Corona = new RendererInfo("Corona", "CO");
            IRay = new RendererInfo("Iray", "IR");
            Indigo = new RendererInfo("Indigo", "IN");
            Brazil = new RendererInfo("Brazil", "BR");
            Scanline = new RendererInfo("Scanline", "SC");
            Fryrender = new RendererInfo("Fryrender", "FR");
            FinalRender = new RendererInfo("Final Render", "FI");
            // Some initials have three letters, so callers must not assume a fixed length of two.
            Octane = new RendererInfo("Octane", "OCT");
            Arion = new RendererInfo("Arion", "AR");
            TheaRender = new RendererInfo("Thea Render", "TH");
            FStorm = new RendererInfo("FStorm", "FS");
            Cineman = new RendererInfo("Cineman", "CM");
            ProRenderer = new RendererInfo("ProRenderer", "PRO");
            Redshift = new RendererInfo("Redshift", "RS");
            Arnold = new RendererInfo("Arnold", "ARN");
            C4dStandard = new RendererInfo("Standard", "STD");
            C4dSoftware = new RendererInfo("Software", "SF");
            C4dHardware = new RendererInfo("Hardware", "HW");
            C4dPhysical = new RendererInfo("Physical", "PHS");

            // Order matters: lookups return the first match, so if two entries share a name or
            // initials, the earlier one wins.
            mRenderers = ImmutableArray.CreateRange(new[]
            {
                VRay,
                MentalRay,
                Maxwell,
                Corona,
                IRay,
                Indigo,
                Brazil,
                Scanline,
                Fryrender,
                FinalRender,
                Octane,
                Arion,
                TheaRender,
                FStorm,
                Cineman,
                ProRenderer,
                Redshift,
                Arnold,
                C4dStandard,
                C4dSoftware,
                C4dHardware,
                C4dPhysical
            });

            // Aliases are only checked when no exact name matches; keys ignore case, so
            // "MentalRay" and "mentalray" both map to Mental Ray.
            mRendererAliasRenderInfoDictionary = ImmutableDictionary.CreateRange(StringComparer.OrdinalIgnoreCase, 
                new []
                {
                    new KeyValuePair<string, RendererInfo>("vray", VRay),
                    new KeyValuePair<string, RendererInfo>("mentalray", MentalRay),
                    new KeyValuePair<string, RendererInfo>("finalrender", FinalRender),
                    new KeyValuePair<string, RendererInfo>("thearender", TheaRender),
                });
        }

        /// <summary>
        /// Tries to find the renderer by name, if it doesn't exist <c>None</c> is returned
        /// </summary>
        /// <remarks>If the renderer isn't found, it will compare against known aliases. For example
        /// "mentalRay" is Autodesk's name for the Autodesk Mental Ray renderer</remarks>
        /// <param name="name">The name to look for</param>
        /// <returns>A render info or <c>None</c> if it doesn't exist</returns>
        public static RendererInfo TryGetRendererByName(string name)
        {
            // A name that matches nothing and no alias gives None, never null. A null name misses
            // the list but makes the dictionary lookup below throw.
            var maxRenderer = mRenderers.FirstOrDefault(r => StringMatcher.ExactMatchNoCase(r.Name, name));
            if (maxRenderer == null)
            {
                //Than try to find a alias
                if(mRendererAliasRenderInfoDictionary.TryGetValue(name, out maxRenderer) == false)
                {
                    maxRenderer = None;
                }
            }

            return maxRenderer;
        }

        /// <summary>
        /// Tries to find the renderer by initials, if it doesn't exist <c>None</c> is returned
        /// </summary>
        /// <param name="initials">The initials to look for</param>
        /// <returns>A render info or <c>None</c> if it doesn't exist</returns>
        public static RendererInfo TryGetRendererInfoForInitials(string initials)
        {
            // Empty initials never match here, because None and Unknown are not in the list, so ""
            // gives None.
            var maxRenderer = mRenderers.FirstOrDefault(r => StringMatcher.ExactMatchNoCase(r.Initials, initials));
            if(maxRenderer == null)
            {
                maxRenderer = None;
            }
            return maxRenderer;
        }

        /// <summary>
        /// Unlike the other overload, this leaves renderer null on a miss rather than None.
        /// </summary>
        public static bool TryGetRendererInfoForInitials(string initials, out RendererInfo renderer)
        {
            renderer = mRenderers.FirstOrDefault(r => StringMatcher.ExactMatchNoCase(r.Initials, initials));
            return renderer != null;
        }
    }
}
