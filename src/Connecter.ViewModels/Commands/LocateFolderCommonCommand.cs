/*
 * Asks the rest of the app to locate the context's file by sending a LocateItemMessage with its
 * path through the message mediator. The base class enables the command only when that path is
 * non-empty.
 */
namespace Connecter.ViewModels.Commands
{
	using Connecter.Model;
	using Connecter.Messaging;
    using Connecter.UI;

    internal class LocateFolderCommonCommand : FilePathContainingCommandContextCommandBase
	{
		#region Fields
		private readonly IMessageMediator mMessageMediator;
		#endregion


		#region Constructors
        public LocateFolderCommonCommand(IMessageMediator messageMediator, double orderingPriority)
			: base("Locate Asset", orderingPriority)
		{
			mMessageMediator = messageMediator;
		}
		#endregion

        #region Methods
                #region Public and Overrides

        public override void Execute(IFilePathContainigCommandContext ctx)
		{
            mMessageMediator.SendMessage(new LocateItemMessage(ctx.FilePath));
		}
				#endregion

        #endregion
	}
}
