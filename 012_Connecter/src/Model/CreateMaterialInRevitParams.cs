using Connecter.IO;
using System.Windows.Media;

namespace Connecter.Model
{
    /// <summary>
    /// Settings for a new material. The defaults are mid grey, half gloss, full image fade and
    /// non-metallic highlights.
    /// </summary>
    public class CreateMaterialInRevitParams
    {
        /// <summary>
        /// Group IDs and orderings run 1 to 5 in step, so groups sort the same way by either value.
        /// </summary>
        private const int GraphicsGroupID = 1;
        private const double GraphicsGroupOrdering = 1D;
        private const string GraphicsGroup = "Graphics";
        private const int InformationGroupID = 2;
        private const double InformationGroupOrdering = 2D;
        private const string InformationGroup = "Information";
        private const int GenericGrouppID = 3;
        private const double GenericGroupOrdering = 3D;
        private const string GenericGroup = "Generic";
        private const int ReflectivityGroupID = 4;
        private const double ReflectivityGroupOrdering = 4D;
        private const string ReflectivityGroup = "Reflectivity";
        /// <summary>
        /// The reflectivity and bump groups start collapsed.
        /// </summary>
        private const GroupCollapseOptions ReflectibityCollapseOptions = GroupCollapseOptions.CollapsedByDefault;
        private const int BumpGroupID = 5;
        private const double BumpGroupOrdering = 5;
        private const string BumpGroup = "Bump";
        private const GroupCollapseOptions ButmpGroupCollapseOptions = GroupCollapseOptions.CollapsedByDefault;

        private const float ValueStep = 0.01f;
        private const double ValueModifier = 100d;

        public string Name { get; set; }

        public bool UseRenderApperance { get; set; }

        public Color Color { get; set; }

        public double Transparency { get; set; }

        public double Glossiness { get; set; }

        public RevitMaterialTextureParams DiffuseMapParams { get; set; }

        public double DiffuseImageFade { get; set; }

        public MaterialHightlights MaterialHightlights { get; set; }

        public double DirectReflectivity { get; set; }

        public double ObliqueReflectivity { get; set; }

        public RevitMaterialTextureParams BumpMapParams { get; set; }

        public double BumpAmount { get; set; }

        public CreateMaterialInRevitParams()
        {
            // 127 is mid grey on the 0-255 channel scale.
            Color = Color.FromRgb(127, 127, 127);
            Glossiness = 0.5d;
            DiffuseImageFade = 1;
            MaterialHightlights = MaterialHightlights.NonMetallic;
            // Both texture parameter objects are created here, so the second constructor can set
            // their paths without a null check.
            DiffuseMapParams = new RevitMaterialTextureParams();
            BumpMapParams = new RevitMaterialTextureParams();
        }

        /// <summary>
        /// Chains to the default constructor first, so the defaults and texture objects exist
        /// before the paths are set.
        /// </summary>
        public CreateMaterialInRevitParams(string name, FilePath diffuseMapFilePath, FilePath bumpMapFilePath) : this()
        {
            Name = name;
            DiffuseMapParams.TextureFilePath = diffuseMapFilePath;
            BumpMapParams.TextureFilePath = bumpMapFilePath;
        }
    }
}
