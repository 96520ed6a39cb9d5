/*
 * Empty request body sent to an Unreal client to ask for its active project.
 */
namespace Connecter.Components.Integration.UnrealEngine
{
	internal class GetActiveProject
	{
		public GetActiveProject()
		{
		}
	}
}
