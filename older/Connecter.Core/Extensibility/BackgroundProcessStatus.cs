/*
 * Seven states reported by IBackgroundProcess.Status; NotRunning is zero and so is the default
 * value.
 */
namespace Connecter.Extensibility
{
	public enum BackgroundProcessStatus
    {
        NotRunning,

        NotSupported,

        Initializing,

        Running,

		Stopped,

		Errored,
        Finished
    }
}
