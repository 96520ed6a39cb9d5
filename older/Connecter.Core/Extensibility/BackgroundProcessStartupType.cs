/*
 * Startup mode of a background process, changed through IBackgroundProcess.ChangeStartupType:
 * Manual or Automatic.
 */
namespace Connecter.Extensibility
{
    public enum BackgroundProcessStartupType
    {
        Manual,

        Automatic
    }
}
