using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;

namespace Connecter.Composition
{
    /// <summary>
    /// Builds the MEF CompositionContainer for the app.
    /// </summary>
    public interface IContainerProvider
    {
        CompositionContainer CreateContainer();
    }

    /// <summary>
    /// Whether a service is exported at runtime, at design time, or in both.
    /// </summary>
    public enum ServiceType { Runtime, DesignTime, Both }
}
