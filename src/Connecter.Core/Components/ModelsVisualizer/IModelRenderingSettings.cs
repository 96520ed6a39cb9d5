/*
 * Rendering settings split into general and scene parameter sets.
 */
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer
{
	public interface IModelRenderingSettings
	{
		IParameterSet Parameters { get; }
		IParameterSet SceneParameters { get; }
	}
}
