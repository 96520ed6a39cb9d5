/*
 * Exposes the application's version and its build date.
 */
using System;

namespace Connecter
{
    public interface IApplicationInfoProvider
    {
        Version Version { get; }
        DateTime BuildDate { get; }
    }
}
