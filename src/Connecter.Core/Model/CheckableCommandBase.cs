namespace Connecter.Model
{
    /// <summary>
    /// Base of the context menu commands that show a check mark.
    /// </summary>
    public abstract class CheckableCommandBase : CommonCommandBase, ICheckableCommand
    {
        public virtual CheckableCommandFlags Flags => CheckableCommandFlags.None;
    }
}
