/*
 * Shortcuts that add one button to an IMultiButtonDialog by wrapping a caption and an action in a
 * single-element ButtonInfo array.
 */
using Connecter.Services;

namespace Connecter.Services
{
  public static class MultiButtonDialogExtensions
  {
    public static void AddButton(this IMultiButtonDialog dialog, string content)
    {
      // An empty action is used when none is given.
      dialog.AddButtons(new IButtonInfo[] { new ButtonInfo(content, () => { }) });
    }

    public static void AddButton(this IMultiButtonDialog dialog, string content, System.Action action)
    {
      dialog.AddButtons(new IButtonInfo[] { new ButtonInfo(content, action) });
    }
  }
}
