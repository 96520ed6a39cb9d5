/*
 * Shows the context's file in Explorer by its full path, under the title "Open in Explorer".
 */
namespace Connecter.ViewModels.Commands
{
	using Connecter.Messaging;
    using Connecter.Model;
    using sybelio.Diagnostics;
    using sybelio.Native;
    using System;

	
	internal class OpenInExplorerCommonCommand : FilePathContainingCommandContextCommandBase
	{
		public OpenInExplorerCommonCommand(double orderingPriority)
			: base("Open in Explorer", orderingPriority)
		{
		}

        public override void Execute(IFilePathContainigCommandContext ctx)
		{
            try
            {
                WindowsUtils.OpenFileInExplorer(ctx.FilePath.FullPath);
            }
            catch (Exception ex)
            {
                // Any exception is logged with the path and not rethrown, so a failure here does
                // not propagate to the caller.
                Log.Error(ex, "Error while opening in explorer {0}", ctx.FilePath);
            }
		}
	}
}
