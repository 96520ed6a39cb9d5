using System.Collections.Generic;

namespace Connecter.Extensibility
{
    /// <summary>
    /// Enumerates every object that exposes settings.
    /// </summary>
    public interface IObjectWithSettingsList
    {
        IEnumerable<IObjectWithSettings> Objects { get; }
    }
}
