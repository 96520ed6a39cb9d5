/*
 * Serialized entry holding one integration log file's full path.
 */
namespace Connecter.Components.Feedbacker
{
	internal class IntegrationLogInfo
	{
		public string FileFullPath
		{
			get;
			set;
		}
	}
}
