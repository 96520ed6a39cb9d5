/*
 * Carries a single tooltip string, which the parameterless constructor leaves null.
 */
namespace Connecter.Model
{
  public class TooltipConfiguration
  {
    public string Tooltip { get; set; }

    public TooltipConfiguration()
    {
    }

    public TooltipConfiguration(string tooltip)
    {
      this.Tooltip = tooltip;
    }
  }
}
