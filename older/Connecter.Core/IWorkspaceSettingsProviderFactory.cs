/*
 * Factory that creates an IWorkspaceSettingsProvider without any arguments.
 */
namespace Connecter
{
	public interface IWorkspaceSettingsProviderFactory
    {
        IWorkspaceSettingsProvider CreateProvider();
	}
}
