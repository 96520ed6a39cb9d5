/*
 * Six independent boolean switches for a comparison, each false until set; the class itself
 * attaches no behaviour to them.
 */
namespace Connecter.Model
{
    public class ComparisonOptions
    {
        public bool GetHistograms { get; set; }
        public bool GetPercentage { get; set; }
        public bool GetBorders { get; set; }
        public bool GetPixels { get; set; }
        public bool CompareWithRotation { get; set; }
        public bool CompareWithFlip { get; set; }
    }
}
