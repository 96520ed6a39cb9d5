/*
 * Exposes the time an object was created.
 */
using System;

namespace Connecter
{
    public interface IContainCreatedAt
    {
        DateTime CreatedAt { get; }
    }
}
