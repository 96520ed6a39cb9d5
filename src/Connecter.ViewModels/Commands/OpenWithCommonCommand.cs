/*
 * Offers the system's Open With choice for the context's file by passing its full path to
 * WindowsUtils.TryRunOpenWith.
 */
namespace Connecter.ViewModels.Commands
{
	using Connecter.Model;
    using sybelio.Native;

	
	internal class OpenWithCommonCommand : FilePathContainingCommandContextCommandBase
	{
		public OpenWithCommonCommand(double orderingPriority)
			: base("Open With", orderingPriority)
		{
		}

        public override void Execute(IFilePathContainigCommandContext ctx)
		{
            WindowsUtils.TryRunOpenWith(ctx.FilePath.FullPath);
		}
	}
}
