/*
 * Fixed record of one comparison under a given transformation: a difference percentage, a
 * Bhattacharyya percentage and the difference image.
 */
using System.Drawing;

namespace Connecter.Model
{
  public class DifferenceResult
  {
        public float DifferencePercentage { get; private set; }
        /// <summary>
        /// Both formatted properties use the current culture with one decimal, so 45.67 gives "45.7
        /// %", or "45,7 %" in a culture that uses a decimal comma.
        /// </summary>
        public string FormattedDifferencePercentage { get { return string.Format("{0:0.0} %", this.DifferencePercentage);} }

        public float BhattacharyyaPercentage { get; private set; }
        public string FormattedBhattacharyyaPercentage { get { return string.Format("{0:0.0} %", this.BhattacharyyaPercentage); } }

        public Bitmap DifferenceImage { get; private set; }
        public TransformationType TransformationType { get; private set; }

        public DifferenceResult(float differencePercentage, float bhattacharyyaPercentage, Bitmap differenceImage, TransformationType transformationType)
        {
            this.DifferencePercentage = differencePercentage;
            this.BhattacharyyaPercentage = bhattacharyyaPercentage;
            this.DifferenceImage = differenceImage;
            this.TransformationType = transformationType;
        }
    }
}
