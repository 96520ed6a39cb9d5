/*
 * A disposable, navigable lightbox sequence exposing its current object and a change event.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.Lightbox
{
	public interface ILightboxSequence : INavigatableLightboxSequence, System.IDisposable
	{
		IContainsPreviews CurrentObject { get; }

		event System.EventHandler CurrentObjectChanged;
	}
}
