/*
 * Non-generic base for command groups that passes the command type through to
 * CommonCommandViewModelBase.
 */
using Connecter.Model;

namespace Connecter.ViewModels
{
	public abstract class CommandGroupViewModel : CommonCommandViewModelBase
	{
		protected CommandGroupViewModel( ElementType commandType ) : base( commandType )
		{
		}
	}
}
