/*
 * Base view model for input handling. ProcessInputEvent hands the view model to the event's
 * Dispatch. The key and mouse handlers are all virtual and return false, meaning not handled.
 * Subclasses override only the events they consume and return true for those.
 */
namespace Connecter.ViewModels
{
	using Connecter.Input;

	public class InputEventHandlingViewModelBase : BaseViewModel, IInputEventProcessor, IInputHandler
	{
		public bool ProcessInputEvent(InputEvent evnt)
		{
			// Reports whether the dispatched handler handled the event.
			return evnt.Dispatch(this);
		}
		
		public virtual bool KeyDown(KeyInputEvent keyInputEvent)
		{
			return false;
		}

		public virtual bool KeyUp(KeyInputEvent keyInputEvent)
		{
			return false;
		}

		public virtual bool MouseMove(MouseMoveInputEvent mouseMoveInputEvent)
		{
			return false;
		}

		public virtual bool MouseWheel(MouseWheelInputEvent mouseWheelInputEvent)
		{
			return false;
		}

		public virtual bool MouseButtonDown(MouseButtonInputEvent mouseButtonInputEvent)
		{
			return false;
		}

		public virtual bool MouseButtonUp(MouseButtonInputEvent mouseButtonInputEvent)
		{
			return false;
		}
	}
}
