/*
 * Kinds of content a lightbox can show, with None as the first value.
 */
namespace Connecter.ViewModels.Lightbox
{
  internal enum LightboxContextType
  {
    None,
    Item,
    WebProduct,
    File,
    Bitmap,
    ArchiveEntry
  }
}
