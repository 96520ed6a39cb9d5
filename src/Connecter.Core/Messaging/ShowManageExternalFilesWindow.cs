/*
 * Message that holds only the ManageExternalFilesParams passed to its constructor. Params cannot
 * be reassigned from outside.
 */
using Connecter.Components.ManageExternalFiles;
using Connecter.Model;

namespace Connecter.Messaging
{
	public sealed class ShowManageExternalFilesWindow
	{
        public ManageExternalFilesParams Params { get; private set; }

		public ShowManageExternalFilesWindow(ManageExternalFilesParams prms)
		{
			this.Params = prms;
		}
	}
}
