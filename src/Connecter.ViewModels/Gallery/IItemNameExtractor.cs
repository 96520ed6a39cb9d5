/*
 * Contract that turns a FileName into a FileNameInfo.
 */
using Connecter.IO;

namespace Connecter.ViewModels.Gallery
{
  internal interface IItemNameExtractor
  {
    FileNameInfo Extract(FileName fileName);
  }
}
