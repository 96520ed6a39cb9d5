/*
 * Base for commands that act on a file path taken from their context. A command is enabled only
 * while the context holds a non-empty path, and it keeps the same title in either state.
 * Subclasses supply only Execute. The reported command type is fixed, and the ordering priority
 * comes from the constructor.
 */
namespace Connecter.ViewModels.Commands
{
    using Connecter;
    using Connecter.Model;
    using sybelio.Diagnostics;
    using sybelio.Native;

    /// <summary>
    /// Base class for <see cref="ICommand&lt;IFilePathContainigCommandContext&gt;"/>
    /// </summary>
    internal abstract class FilePathContainingCommandContextCommandBase : CommonCommandBase,
        ICommand<IFilePathContainigCommandContext>
    {
		#region Fields

        /// <summary>
        /// The command's label, used in both the enabled and the disabled status.
        /// </summary>
        private readonly string mTitle;
		private readonly double mOrderingPriority;
		#endregion

		#region Properties
			#region Public and Overrides
				#region Virtuals

        public abstract void Execute(IFilePathContainigCommandContext ctx);

		#endregion Virtuals
                #region ICommonCommand<IFilePathContainigCommandContext, CommandStatus>

        public override ElementType CommandType
        {
            get { return ElementType.Emtpy; }
        }

		public override double OrderingPriority
		{
            get { return mOrderingPriority; }
		}
				#endregion

			#endregion Public and Overrides
		#endregion Properties

		#region Constructors
		public FilePathContainingCommandContextCommandBase(
			string title,
			double orderingPriority)
		{
			mTitle = title;
			mOrderingPriority = orderingPriority;
		}
		#endregion Constructors

        #region Methods
                #region ICommonCommand<IFilePathContainigCommandContext, CommandStatus>

        public CommandStatus GetStatus(IFilePathContainigCommandContext ctx)
		{
            // A null or empty path yields a disabled status, and the title is passed in both
            // branches.
            if (!ctx.FilePath.IsNullOrEmpty())
                return CommandStatus.Enabled(mTitle);
            return CommandStatus.Disabled(mTitle);
		}
		#endregion
		#endregion Methods
	}
}
