/*
 * Enumerates the two zoom directions; ZoomIn is 0 and ZoomOut is 1.
 */
namespace Connecter.Controls
{
  public enum ZoomMode
  {
    ZoomIn,
    ZoomOut
  }
}
