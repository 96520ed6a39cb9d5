/*
 * Converts WPF colors to Assimp colors by scaling each 0–255 channel to 0–1, so 255 gives 1.0 and
 * 51 gives 0.2; alpha is not passed on.
 */
using System.Windows.Media;
using Assimp;

namespace Connecter.Components
{
  internal static class ColorExtensions
  {
    public static Color4D ToAssimpColor(this Color color)
    {
      return new Color4D(color.R / 255f, color.G / 255f, color.B / 255f);
    }

    public static Color3D ToAssimpColor3D(this Color color)
    {
      return new Color3D(color.R / 255f, color.G / 255f, color.B / 255f);
    }
  }
}
