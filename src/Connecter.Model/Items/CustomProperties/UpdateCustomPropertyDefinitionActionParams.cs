/*
 * Carries the definition to update and its changes for UpdateCustomPropertyDefinitionAction; the
 * single-change constructor wraps its change in a one-element array.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.CustomProperties
{
  internal class UpdateCustomPropertyDefinitionActionParams
  {
    public UpdateCustomPropertyDefinitionActionParams (CustomPropertyDefinitionBase definition, CustomPropertyDefinitionChange change)
      : this ( definition, new[] { change } )
    {
    }

    public UpdateCustomPropertyDefinitionActionParams (CustomPropertyDefinitionBase definition, IEnumerable<CustomPropertyDefinitionChange> changes)
    {
      Definition = definition;
      Changes = changes;
    }


    public CustomPropertyDefinitionBase Definition { get; set; }

    /// <summary>
    /// The action enumerates Changes several times, once per phase and again for removals.
    /// </summary>
    public IEnumerable<CustomPropertyDefinitionChange> Changes { get; set; }
  }
}
