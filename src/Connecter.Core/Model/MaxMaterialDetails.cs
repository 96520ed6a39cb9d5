/*
 * Identifies a material by its file, its index and its name; all three are fixed at construction.
 */
using Connecter.IO;

namespace Connecter.Model
{
  public class MaxMaterialDetails
  {
    public FilePath FilePath { get; private set; }
    public int Index { get; private set; }
    public string Name { get; private set; }

    public MaxMaterialDetails(FilePath filePath, int index, string name)
    {
      this.FilePath = filePath;
      this.Index = index;
      this.Name = name;
    }
  }
}
