/*
 * Opens the operating system's properties dialog for the context's file, using its full path.
 */
namespace Connecter.ViewModels.Commands
{
	using Connecter.Messaging;
	using Connecter.Model;
	using Connecter.UI;
    using sybelio.Diagnostics;
    using sybelio.Native;
    using System;

	
	internal class OpenFilePropertiesCommonCommand : FilePathContainingCommandContextCommandBase
	{
		public OpenFilePropertiesCommonCommand(double orderingPriority)
			: base("Properties", orderingPriority)
		{
		}

        public override void Execute(IFilePathContainigCommandContext ctx)
		{
			try
			{
                NativeMethods.ShowFileProperties(ctx.FilePath.FullPath);
			}
			catch (Exception exc)
			{
                // Failures are logged with the path and swallowed, so a native error does not
                // escape the menu command.
                Log.Error(exc, "exception while trying to open windows properties for: {0}", ctx.FilePath);
			}
		}
	}
}
