/*
 * Holds the settings for creating a material, laid out for a generated editor. Each editable
 * property carries a DynamicAttributeDescriptor with a label, a per-property order, and the ID,
 * name and ordering of its group, plus collapse options and a control type where set. The private
 * constants hold each group's metadata, so all properties of a group pass the same values. The
 * default constructor fills the defaults, and the three-argument constructor runs it before
 * setting the name and both texture paths.
 */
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
        /// <summary>
        /// Glossiness, diffuse map, image fade and highlights all pass GenericGrouppID, so changing
        /// it moves all four properties together.
        /// </summary>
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
        /// <summary>
        /// The int literal 5 is converted to the double 5.0, matching the D-suffixed orderings of
        /// the other groups.
        /// </summary>
        private const double BumpGroupOrdering = 5;
        private const string BumpGroup = "Bump";
        /// <summary>
        /// Same value as ReflectibityCollapseOptions but a separate constant, so each group's
        /// starting state can be changed on its own.
        /// </summary>
        private const GroupCollapseOptions ButmpGroupCollapseOptions = GroupCollapseOptions.CollapsedByDefault;

        private const float ValueStep = 0.01f;
        private const double ValueModifier = 100d;

        /// <summary>
        /// The per-property values run from 10 here to 120 on BumpAmount in steps of 10, leaving
        /// gaps for new properties.
        /// </summary>
        [DynamicAttributeDescriptor("Name", 10d, InformationGroupID, InformationGroup, InformationGroupOrdering, controlType: DynamicAttributeControlType.TextBox)]
        public string Name { get; set; }

        [DynamicAttributeDescriptor("Use render appearance", 20d, GraphicsGroupID, GraphicsGroup, GraphicsGroupOrdering)]
        public bool UseRenderApperance { get; set; }

        [DynamicAttributeDescriptor("Color", 30d, GraphicsGroupID, GraphicsGroup, GraphicsGroupOrdering)]
        public Color Color { get; set; }

        /// <summary>
        /// The constructor does not set Transparency, so it starts at 0; the same holds for both
        /// reflectivity values and BumpAmount, and UseRenderApperance starts false.
        /// </summary>
        [DynamicAttributeDescriptor("Transparency", 40d, GraphicsGroupID, GraphicsGroup, GraphicsGroupOrdering, controlType: DynamicAttributeControlType.DoubleInput)]
        public double Transparency { get; set; }

        [DynamicAttributeDescriptor("Glossiness", 50d, GenericGrouppID, GenericGroup, GenericGroupOrdering, controlType: DynamicAttributeControlType.DoubleInput)]
        public double Glossiness { get; set; }

        /// <summary>
        /// SettingsGroup is used for both nested RevitMaterialTextureParams properties, diffuse
        /// here and bump below.
        /// </summary>
        [DynamicAttributeDescriptor("Diffuse map", 60d, GenericGrouppID, GenericGroup, GenericGroupOrdering, controlType: DynamicAttributeControlType.SettingsGroup)]
        public RevitMaterialTextureParams DiffuseMapParams { get; set; }

        [DynamicAttributeDescriptor("Image fade", 70d, GenericGrouppID, GenericGroup, GenericGroupOrdering, controlType: DynamicAttributeControlType.DoubleInput)]
        public double DiffuseImageFade { get; set; }

        [DynamicAttributeDescriptor("Highlights", 80d, GenericGrouppID, GenericGroup, GenericGroupOrdering)]
        public MaterialHightlights MaterialHightlights { get; set; }

        /// <summary>
        /// The collapse option is passed by position as the sixth argument, ahead of the named
        /// controlType.
        /// </summary>
        [DynamicAttributeDescriptor("Direct", 90d, ReflectivityGroupID, ReflectivityGroup, ReflectivityGroupOrdering, ReflectibityCollapseOptions, controlType: DynamicAttributeControlType.DoubleInput)]
        public double DirectReflectivity { get; set; }

        [DynamicAttributeDescriptor("Oblique", 100d, ReflectivityGroupID, ReflectivityGroup, ReflectivityGroupOrdering, ReflectibityCollapseOptions, controlType: DynamicAttributeControlType.DoubleInput)]
        public double ObliqueReflectivity { get; set; }

        [DynamicAttributeDescriptor("Bump map", 110d, BumpGroupID, BumpGroup, BumpGroupOrdering, ButmpGroupCollapseOptions, controlType: DynamicAttributeControlType.SettingsGroup)]
        public RevitMaterialTextureParams BumpMapParams { get; set; }

        [DynamicAttributeDescriptor("Amount", 120d, BumpGroupID, BumpGroup, BumpGroupOrdering, ButmpGroupCollapseOptions, controlType: DynamicAttributeControlType.DoubleInput)]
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
            // Only TextureFilePath is set, so the other settings of each texture object stay as
            // its own constructor left them.
            DiffuseMapParams.TextureFilePath = diffuseMapFilePath;
            BumpMapParams.TextureFilePath = bumpMapFilePath;
        }
    }
}
