/*
 * Declares a holder of custom property instances whose add and remove events each carry a batch,
 * so one event may report several instances.
 */
using System.Collections.Generic;
using sybelio;

namespace Connecter.Model.BusinessObjects
{
    public interface IContainCustomProperties
    {
        IEnumerable<ICustomPropertyInstance> CustomProperties { get; }

        event SingleValueArgsEventHandler<IEnumerable<ICustomPropertyInstance>> CustomPropertiesAdded;
        event SingleValueArgsEventHandler<IEnumerable<ICustomPropertyInstance>> CustomPropertiesRemoved;
    }
}
