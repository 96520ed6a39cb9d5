/*
 * Dispatches a settings dialog's ShowDialog through SendWorkAsync and reads its Settings as a type
 * the caller chooses.
 */
using Connecter.Services;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Connecter.Services
{
  public static class SettingsDialogPresenterServiceExtensions
  {
    public static Task<SettingsDialogResult> ShowDialogAsync(this ISettingsDialog dialog)
    {
      return dialog.SendWorkAsync(p => p.ShowDialog(), DispatcherPriority.Normal);
    }

    public static T GetSettings<T>(this ISettingsDialog dialog)
    {
      // The cast through object lets any T compile; a mismatched type throws InvalidCastException
      // at run time.
      return (T)(object)dialog.Settings;
    }
  }
}
