/*
 * Handler contract with a single parameterless Initialize method.
 */
namespace Connecter
{
	public interface IViewMessagesHandler
	{
		void Initialize();
	}
}
