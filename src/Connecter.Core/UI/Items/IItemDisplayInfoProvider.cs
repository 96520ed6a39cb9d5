/*
 * Disposable provider that holds the current display info, raises an event when it changes, and
 * runs asynchronously.
 */
using Connecter.UI.Items;
using System;

namespace Connecter.UI.Items
{
	public interface IItemDisplayInfoProvider : IDisposable
	{
		ItemDisplayInfo DisplayInfo { get; }

		event EventHandler DisplayInfoChanged;

		System.Threading.Tasks.Task RunAsync();
	}
}
