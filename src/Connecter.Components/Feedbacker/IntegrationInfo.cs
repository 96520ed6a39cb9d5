/*
 * Serialized description of one integration plugin, including its log file paths.
 */
namespace Connecter.Components.Feedbacker
{
	internal class IntegrationInfo
	{
		public string DisplayName
		{
			get;
			set;
		}

		public double DisplayOrderingPriority
		{
			get;
			set;
		}

		public IntegrationLogInfo[] Logs
		{
			get;
			set;
		}
	}
}
