/*
 * Holds the texture settings of a Revit material, with each public property tagged with a
 * DynamicAttributeDescriptor that gives its display label and a ordering value from 1 to 7. The
 * private constants define an ID, ordering and display name for five groups (Graphics,
 * Information, Generic, Reflectivity, Bump), with Reflectivity and Bump collapsed by default.
 */
namespace Connecter.Model
{
  public class RevitMaterialTextureParams
  {
    private const int GraphicsGroupID = 1;
    private const double GraphicsGroupOrdering = 1;
    private const string GraphicsGroup = "Graphics";
    private const int InformationGroupID = 2;
    private const double InformationGroupOrdering = 2;
    private const string InformationGroup = "Information";
    private const int GenericGrouppID = 3;
    private const double GenericGroupOrdering = 3;
    private const string GenericGroup = "Generic";
    private const int ReflectivityGroupID = 4;
    private const double ReflectivityGroupOrdering = 4;
    private const string ReflectivityGroup = "Reflectivity";
    private const GroupCollapseOptions ReflectibityCollapseOptions = GroupCollapseOptions.CollapsedByDefault;
    private const int BumpGroupID = 5;
    private const double BumpGroupOrdering = 5;
    private const string BumpGroup = "Bump";
    private const GroupCollapseOptions ButmpGroupCollapseOptions = GroupCollapseOptions.CollapsedByDefault;
    private const float ValueStep = 0.01f;
    private const double ValueModifier = 100;
    /// <summary>
    /// The second argument sets the display order; the properties go from 1 for the image to 7 for
    /// vertical repeat.
    /// </summary>
    [DynamicAttributeDescriptor("Image", 1d, -1)]
    public IO.FilePath TextureFilePath { get; set; }
    /// <summary>
    /// Brightness and Rotation are the only properties that ask for the DoubleInput control type.
    /// </summary>
    [DynamicAttributeDescriptor("Brightness", 2d, -1, controlType: DynamicAttributeControlType.DoubleInput)]
    public double Brightness { get; set; }
    [DynamicAttributeDescriptor("Invert image", 3d, -1)]
    public bool InvertImage { get; set; }
    [DynamicAttributeDescriptor("Link texture transforms", 4d, -1)]
    public bool LinkTextureTransforms { get; set; }
    [DynamicAttributeDescriptor("Rotation", 5d, -1, controlType: DynamicAttributeControlType.DoubleInput)]
    public double Rotation { get; set; }
    [DynamicAttributeDescriptor("Horizontal repeat", 6d, -1)]
    public RevitTextureRepeat HorizontalRepeat { get; set; }
    [DynamicAttributeDescriptor("Vertical repeat", 7d, -1)]
    public RevitTextureRepeat VerticalRepeat { get; set; }

    /// <summary>
    /// Starts with brightness 1 and tiling in both directions; the image path and rotation keep
    /// their type defaults.
    /// </summary>
    public RevitMaterialTextureParams()
    {
      Brightness = 1;
      HorizontalRepeat = RevitTextureRepeat.Tile;
      VerticalRepeat = RevitTextureRepeat.Tile;
    }
  }
}
