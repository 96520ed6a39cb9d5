/*
 * An integration event identified by a string Guid and a string Type.
 */
using System;

namespace Connecter.Teamwork
{    
    public interface IIntegrationEvent
    {
        string Guid { get; }
        string Type { get; }
    }
}
