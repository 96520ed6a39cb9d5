/*
 * Shared MEF service provider for a personal workspace. Its base receives a factory built from the
 * workspace and a catalog of the executing assembly's parts, together with the name "Personal
 * Workspace".
 */
using Connecter.Model.Personal;

using System.ComponentModel.Composition;
using System.Reflection;
using System.ComponentModel.Composition.Hosting;

namespace Connecter.Personal.DataAccess
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(PersonalWorkspaceServiceProvider))]
	public class PersonalWorkspaceServiceProvider : PersonalWorkspaceServiceProviderBase
	{
		#region Constructor
		
		/// <summary>
		/// MEF uses this constructor, so the active workspace is read once, when the shared part is
		/// created.
		/// </summary>
		[ImportingConstructor]
		public PersonalWorkspaceServiceProvider(IPersonalModuleState moduleState) : this(
			moduleState.ActiveWorkspace)
		{}

		public PersonalWorkspaceServiceProvider(IPersonalWorkspace personalWorkspace)
			: base(new DataProviderFromAssemblyFactory(personalWorkspace,
			new AssemblyCatalog(Assembly.GetExecutingAssembly())), "Personal Workspace")
		{}

		#endregion		
	}
}
