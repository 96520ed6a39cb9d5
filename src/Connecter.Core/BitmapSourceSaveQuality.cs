/*
 * Four ordered image save quality levels, from Low (0) up to VeryHigh (3).
 */
namespace Connecter
{
    public enum BitmapSourceSaveQuality
    {
        Low,
        Mid,
        High,
        VeryHigh
    }
}
