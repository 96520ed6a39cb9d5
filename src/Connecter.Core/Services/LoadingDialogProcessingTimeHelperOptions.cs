/*
 * Display options for the timer; ShowHours switches the elapsed format from mm:ss to hh:mm:ss.
 */
namespace Connecter.Services
{
	public class LoadingDialogProcessingTimeHelperOptions
	{
		public bool ShowHours { get; set; }
	}
}
