/*
 * Carries the custom property definition that a delete action removes; it is set once at
 * construction.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.CustomProperties {
  internal class DeleteCustomPropertyDefinitionActionParams {
    public ICustomPropertyDefinition Definition { get; private set; }

    public DeleteCustomPropertyDefinitionActionParams(ICustomPropertyDefinition definition) {
      Definition = definition;
    }
  }
}
