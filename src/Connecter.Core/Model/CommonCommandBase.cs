using System;

namespace Connecter.Model
{
    /// <summary>
    /// Base of the context menu commands: the type and ordering each command gives, and the
    /// RequiresRefresh event a command raises when its status must be read again.
    /// </summary>
    public abstract class CommonCommandBase : ICommonCommand
    {
        public abstract ElementType CommandType { get; }

        public abstract double OrderingPriority { get; }

        public event EventHandler RequiresRefresh;

        protected void RaiseRequiresRefresh()
        {
            RequiresRefresh?.Invoke(this, EventArgs.Empty);
        }
    }
}
