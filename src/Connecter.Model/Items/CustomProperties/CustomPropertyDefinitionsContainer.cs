using System.ComponentModel.Composition;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.CustomProperties
{
  /// <summary>
  /// Contains all currently loaded instances of CustomPropertyDefinition objects.
  /// </summary>
  [Export ( typeof ( ICustomPropertyDefinitionsContainer ) )]
  [Export ( typeof ( CustomPropertyDefinitionsContainer ) )]
  [PartCreationPolicy ( CreationPolicy.Shared )]
  internal class CustomPropertyDefinitionsContainer : EntitiesContainerBase<ICustomPropertyDefinition>, ICustomPropertyDefinitionsContainer
  {

  }

}
