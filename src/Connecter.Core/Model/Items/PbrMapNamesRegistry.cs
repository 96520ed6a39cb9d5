/*
 * Lists lowercase name fragments that identify PBR texture maps by role, such as base colour,
 * metallic or normal, plus a combined list of names across several roles. The lists are built once
 * by the static constructor before first use and are exposed as read-only lists.
 */
using Connecter.Common;
using Connecter.Model;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.Items
{
    public static class PbrMapNamesRegistry
    {
        public static readonly IReadOnlyList<string> AllTextures;

        public static readonly IReadOnlyList<string> BaseColor, Metallic, Roughness;
        public static readonly IReadOnlyList<string> Diffuse, Specular, Glossiness;
        public static readonly IReadOnlyList<string> Normal, Height, Depth, Displacement;
        public static readonly IReadOnlyList<string> Opacity, AmbientOcclusion;

        static PbrMapNamesRegistry()
        {
            // A name may belong to several roles: "albedo" and "mask" are in both BaseColor and
            // Diffuse, so a lookup by name alone can match more than one role.
            BaseColor =         new string[] { "base color", "base_color", "basecolor", "albedo", "mask" };
            Metallic =          new string[] { "metallic", "metalness" };
            Roughness =         new string[] { "roughness" };  

            Diffuse =           new string[] { "diffuse", "albedo", "mask", "diff" };
            Specular =          new string[] { "specular level", "specular_level", "specularlevel", "specular", "spec"};
            Glossiness =        new string[] { "glossiness", "gloss" };

            Normal =            new string[] { "normal", "norm", "nrm", "nrml", "normals" };
            Height =            new string[] { "height", "bump" };
            Depth =             new string[] { "depth" };
            Displacement =      new string[] { "displacement" };


            Opacity =           new string[] { "opacity", "transparency" };
            // Distinct in AllTextures collapses names that appear more than once, whether within
            // this list or across lists.
            AmbientOcclusion =  new string[] { "ambient occlusion", "ambient_occlusion", "ambientocclusion", "ambient", "ao", "ambient", "cavity" };

            // Union keeps the order in which names are first seen, so "albedo" sits at its
            // BaseColor position and is not repeated under Diffuse. The result is turned into an
            // array once and shared.
            AllTextures = BaseColor.Union(Metallic)
                                .Union(Roughness)
                                .Union(Diffuse)
                                .Union(Specular)
                                .Union(Glossiness)
                                .Union(Normal)
                                .Union(Height)
                                .Union(Displacement)
                                .Union(Opacity)
                                .Union(AmbientOcclusion)
                                .Distinct()
                                .ToArray();
        }
    }
}
