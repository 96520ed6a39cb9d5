/*
 * Gives commands double ordering values from 5 to 50, with gaps such as 10 to 20 so new values can
 * sit between existing ones.
 */
namespace Connecter.ViewModels
{
  internal static class CommandsOrdering
  {
    public const double Preview = 5.0;
    public const double Open = 8.0;
    public const double OpenWith = 9.0;
    public const double LocateFolder = 10.0;
    public const double RemovePreviews = 20.0;
    public const double RemoveAndDeletePreviews = 30.0;
    public const double OpenInExplorer = 40.0;
    public const double Properties = 50.0;
  }
}
