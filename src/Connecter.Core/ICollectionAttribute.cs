/*
 * A settable value with its candidate values and an event for value changes.
 */
using System;
using System.Collections.Generic;

namespace Connecter
{
    public interface ICollectionAttribute
    {
        object Value { get; set; }
        IEnumerable<object> PotentialValues { get; }
        event EventHandler ValueChanged;
    }
}
