/*
 * Declares a single factory method that returns a MEF CompositionContainer.
 */
using System.ComponentModel.Composition.Hosting;

namespace Connecter.Composition
{
	public interface IContainerProvider
    {
        CompositionContainer CreateContainer();
	}
}
