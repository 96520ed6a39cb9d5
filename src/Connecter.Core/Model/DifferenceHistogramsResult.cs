/*
 * Wraps a histogram difference percentage; FormattedPercentage shows one decimal, so 12.34 becomes
 * "12.3 %".
 */
namespace Connecter.Model
{
  public class DifferenceHistogramsResult
  {
    public float Percentage { get; private set; }
    public string FormattedPercentage { get { return string.Format("{0:0.0} %", this.Percentage); } }

    public DifferenceHistogramsResult(float percentage)
    {
      this.Percentage = percentage;
    }
  }
}
