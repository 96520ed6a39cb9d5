/*
 * A runtime-defined enumeration type that lists its values.
 */
using System.Collections.Generic;

namespace Connecter
{
    public interface ICustomEnumType
    {
        IEnumerable<ICustomEnumValue> Values { get; }
    }
}
