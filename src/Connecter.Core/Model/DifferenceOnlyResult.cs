/*
 * Pairs a difference percentage with a difference-only image and the transformation it was
 * computed under. FormattedPercentage uses the current culture with one decimal, so 7 becomes "7.0
 * %".
 */
using System.Drawing;

namespace Connecter.Model
{
    public class DifferenceOnlyResult
    {
        public float Percentage { get; private set; }
        public string FormattedPercentage { get { return string.Format("{0:0.0} %", this.Percentage); } }
        public Bitmap DifferenceOnlyImage { get; private set; }
        public TransformationType TransformationType { get; private set; }

        public DifferenceOnlyResult(float percentage, Bitmap differenceOnlyImage, TransformationType transformationType)
        {
            this.DifferenceOnlyImage = differenceOnlyImage;
            this.Percentage = percentage;
            this.TransformationType = transformationType;
        }
    }
}
