/*
 * Turns an Unreal Engine asset class name into a readable asset type label. AssetClassToAssetType
 * tests prefixes in a fixed order. Curve, texture and animation classes go to their own helpers,
 * and material instances and blueprints get fixed labels. Any other name is split with a space
 * wherever a lowercase letter meets an uppercase one.
 */
using System.Text.RegularExpressions;

namespace Connecter.Components.Integration.UnrealEngine
{
    using sybelio.IO;

    internal static class AssetClassFormatter
    {

        private const string Anim = "Anim";
        private const string Curve = "Curve";
        private const string Texture = "Texture";
        private const string TextureCube = "TextureCube";
        private const string MaterialInstance = "MaterialInstance";
        private const string MaterialInstanceDisplayName = "Material Instance";
        private const string Blueprint = "Blueprint";
        private const string BlueprintDisplayName = "Blueprint Class";
        private const string Color = "Color";
        private const string LinearColor = "LinearColor";

        /// <summary>
        /// The prefix tests are case-sensitive StartsWith checks and the first match wins, so
        /// "TextureCube" is handled by FormatTexture instead of falling through. For example,
        /// "MaterialInstanceConstant" gives "Material Instance" and "SoundWave" gives "Sound Wave".
        /// A null assetClass throws at the first StartsWith.
        /// </summary>
        public static string AssetClassToAssetType(string assetClass)
        {

            if (assetClass.StartsWith(Curve))
            {
                return FormatCurve(assetClass);
            }

            if (assetClass.StartsWith(Texture))
            {
                return FormatTexture(assetClass);
            }

            if (assetClass.StartsWith(Anim))
            {
                return FormatAnimation(assetClass);
            }

            if (assetClass.StartsWith(MaterialInstance))
            {
                return MaterialInstanceDisplayName;
            }

            if (assetClass.StartsWith(Blueprint))
            {
                return BlueprintDisplayName;
            }
            
            return InsertSpaceBeforeCapitalLetters(assetClass);
        }

        private static string FormatTexture(string assetClass)
        {
            // Only the cube class keeps its detail. When ExactMatchNoCase matches TextureCube, the
            // result is "Texture Cube"; "Texture2D" or any other Texture class becomes plain
            // "Texture".
            if (assetClass.ExactMatchNoCase(TextureCube))
            {
                return InsertSpaceBeforeCapitalLetters(assetClass);
            }

            return Texture;
        }

        private static string FormatCurve(string assetClass)
        {
            // The Curve prefix is cut off and the rest is put before the word, so "CurveFloat"
            // gives "Float Curve" and "CurveLinearColor" gives "Color Curve" through
            // FormatCurveType.
            return string.Format("{0} {1}", FormatCurveType(assetClass.Substring(Curve.Length)), Curve);
        }

        private static string FormatCurveType(string curveType)
        {
            if (curveType.ExactMatchNoCase(LinearColor))
            {
                return Color;
            }

            return curveType;
        }

        private static string FormatAnimation(string assetClass)
        {
            // The remainder after Anim is used as it is, without splitting at capitals, so
            // "AnimMontage" gives "Animation Montage".
            return string.Format("Animation {0}", assetClass.Substring(Anim.Length));
        }

        private static string InsertSpaceBeforeCapitalLetters(string assetClass)
        {
            // A space goes in only where a lowercase letter is followed by an uppercase one, so
            // runs of capitals stay joined: "StaticMesh" becomes "Static Mesh", but "UIWidget"
            // stays "UIWidget".
            return Regex.Replace(assetClass, "([a-z])([A-Z])", "$1 $2");
        }

    }
}
