/*
 * Opens the context's file in its default program by passing the full path to
 * WindowsUtils.TryOpenFile.
 */
namespace Connecter.ViewModels.Commands
{
	using Connecter.Model;

	
	internal class OpenFileWithDefaultProgramCommonCommand : FilePathContainingCommandContextCommandBase
	{
		public OpenFileWithDefaultProgramCommonCommand(double orderingPriority)
			: base("Open", orderingPriority)
		{
		}

        public override void Execute(IFilePathContainigCommandContext ctx)
		{
            WindowsUtils.TryOpenFile(ctx.FilePath.FullPath);
		}
	}
}
