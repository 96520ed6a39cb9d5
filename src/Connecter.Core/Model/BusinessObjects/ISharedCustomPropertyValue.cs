/*
 * Declares one value in a shared definition's list, carrying its own ID, Guid and type, plus a
 * change event.
 */
using System;

namespace Connecter.Model.BusinessObjects
{
    public interface ISharedCustomPropertyValue
    {
        long ID { get; }
        Guid Guid { get; }
        CustomPropertyType PropertyType { get; }
        ISharedCustomPropertyDefinition Definition { get; }
        object Value { get; }

        event EventHandler ValueChanged;
    }
}
