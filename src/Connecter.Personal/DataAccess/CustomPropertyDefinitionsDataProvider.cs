/*
 * Registers one shared instance with MEF under both the read-write and the read-only definitions
 * contracts. Every other data call falls through to the base class, which stores nothing.
 */
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using System.ComponentModel.Composition;

namespace Connecter.Personal.DataAccess
{
	[Export(typeof(ICustomPropertyDefinitionsDataProvider))]
	[Export(typeof(IReadOnlyCustomPropertyDefinitionsDataProvider))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class CustomPropertyDefinitionsDataProvider
		: DummyDataProviderBase<CustomPropertyDefinitionEntity>, ICustomPropertyDefinitionsDataProvider
	{
		#region ICustomPropertyDefinitionsDataProvider implementation

		/// <summary>
		/// Deleting a definition value has no effect, because nothing is stored that could be
		/// removed.
		/// </summary>
		public void DeleteValue(CustomPropertyDefinitionValueEntity valueEntity)
		{}

		#endregion
	}
}
