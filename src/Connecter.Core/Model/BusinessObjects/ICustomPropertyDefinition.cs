/*
 * Declares a custom property definition that creates instances of itself; the caller supplies each
 * new instance's ID and Guid.
 */
using System;

namespace Connecter.Model.BusinessObjects
{
    public interface ICustomPropertyDefinition
    {
        long ID { get; }
        Guid Guid { get; }
        string Name { get; }
        CustomPropertyType PropertyType { get; }
        event EventHandler NameChanged;

        ICustomPropertyInstance CreatePropertyInstance(long id, Guid guid);
    }
}
