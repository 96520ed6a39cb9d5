/*
 * Volume constants on a zero-to-one scale: the default is 0.5, with a middle band from 0.3 to 0.6.
 */
namespace Connecter.Controls
{
  public static class VolumeControlDefaultValues
  {
    public const double DefaultVolumeValue = 0.5;
    public const double MinVolumeValue = 0;
    public const double MidVolumeRangeStartValue = 0.3;
    public const double MidVolumeRangeEndValue = 0.6;
    public const double MaxVolumeValue = 1;
  }
}
