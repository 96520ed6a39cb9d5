/*
 * Asynchronous startup step that is also IOrderable, so steps can be sequenced.
 */
using System.Threading.Tasks;

namespace Connecter.Extensibility
{
	public interface IStartupAction : IOrderable
    {
        Task ExecuteAsync();
    }
}
