/*
 * Pairs a command title with its availability. The two factories make a new enabled or disabled
 * status for the given title. NotAvailable is a single instance with an empty title.
 */
namespace Connecter.Model
{
	public sealed class CommonCommandCommandStatus
	{
        public static CommonCommandCommandStatus Enabled(string title) => new CommonCommandCommandStatus(title, CommonCommandAvailability.Enabled);

        public static CommonCommandCommandStatus Disabled(string title) => new CommonCommandCommandStatus(title, CommonCommandAvailability.Disabled);

        /// <summary>
        /// Every use refers to this same object, unlike the factories, which create a new status on
        /// each call.
        /// </summary>
        public static CommonCommandCommandStatus NotAvailable = new CommonCommandCommandStatus(string.Empty, CommonCommandAvailability.NotAvailable);

        public string Title { get; private set; }

		public CommonCommandAvailability Availability { get; private set; }

		public CommonCommandCommandStatus(string title, CommonCommandAvailability status)
		{
           Title = title;
           Availability = status;
		}
	}
}
