/*
 * Wraps a camera controller info object for the view layer and exposes its display name.
 */
using System.ComponentModel.Composition;
using Connecter.Model;

namespace Connecter.ViewModels
{
	class CameraControllerViewModel : BaseViewModel
	{
		public string DisplayName => Controller.DisplayName;
		internal ICameraControllerInfo Controller { get; private set; }

		internal CameraControllerViewModel(ICameraControllerInfo controller)
		{
			Controller = controller;
		}
	}
}
