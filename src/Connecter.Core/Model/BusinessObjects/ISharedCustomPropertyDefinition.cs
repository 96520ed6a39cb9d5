/*
 * Declares a custom property definition that keeps its values on the definition itself as a shared
 * list, raising an event for each value added or removed.
 */
using sybelio;
using System.Collections.Generic;

namespace Connecter.Model.BusinessObjects
{
    public interface ISharedCustomPropertyDefinition : ICustomPropertyDefinition
    {
        IEnumerable<ISharedCustomPropertyValue> Values { get; }
        event SingleValueArgsEventHandler<ISharedCustomPropertyValue> ValueAdded;
        event SingleValueArgsEventHandler<ISharedCustomPropertyValue> ValueRemoved;
    }
}
