/*
 * Orderable tool plugin with a display name, an availability that raises AvailabilityChanged, an
 * Initialize returning Keep or Discard, and Run.
 */
using System;

namespace Connecter.Extensibility
{
	public interface IToolPlugin : IOrderable
    {
		string DisplayName { get; }

        ToolPluginAvailability Availability { get; }

        event EventHandler AvailabilityChanged;

        ToolPluginInitResult Initialize();

        void Run();
	}
}
