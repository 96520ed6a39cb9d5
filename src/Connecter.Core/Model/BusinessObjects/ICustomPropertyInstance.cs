/*
 * Declares one custom property value tied to its definition; Value is an object, so readers
 * interpret it according to PropertyType.
 */
using System;

namespace Connecter.Model.BusinessObjects
{
    public interface ICustomPropertyInstance
    {
        long ID { get; }
        Guid Guid { get; }

        CustomPropertyType PropertyType { get; }
        ICustomPropertyDefinition Definition { get; }
        string Name { get; }
        object Value { get; }

        event EventHandler ValueChanged;
    }
}
