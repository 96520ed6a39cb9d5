/*
 * Holds the options for dumping Revit elements: element type, element ID, and whether to log
 * parameters and properties.
 */
namespace Connecter.Model
{
  public class DumpRevitElementsSettings
  {
    public RevitElementType ElementType { get; set; }
    public bool LogParameters { get; set; }
    public bool LogProperties { get; set; }
    public int ElementId { get; set; }

    /// <summary>
    /// Defaults log parameters only; LogProperties stays false and ElementId 0.
    /// </summary>
    public DumpRevitElementsSettings() { LogParameters = true; }

    public DumpRevitElementsSettings(RevitElementType elementType, bool logParameters, bool logProperties, int elementId)
    {
      ElementType = elementType;
      LogParameters = logParameters;
      LogProperties = logProperties;
      ElementId = elementId;
    }
  }
}
