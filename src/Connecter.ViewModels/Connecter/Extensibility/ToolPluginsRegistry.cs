using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using sybelio.Diagnostics;

namespace Connecter.Extensibility
{
	/// <summary>
	/// The main purporse of this class is to store information about tool plugins that are currently provided
	/// by host application.
	/// </summary>
	/// <remarks>
	/// More importantly, is also does the plugin initialization, because we don't want to have tool plugin initialization
	/// code in the composition of the main application layer, rather place it closer to the plugin handling code that
	/// are provided as dependency to this registry.
	/// </remarks>
	internal class ToolPluginsRegistry
	{
		private ImmutableList<IToolPlugin> mPlugins;

		/// <summary>
		/// Gets the collection of registered tool plugins.
		/// </summary>
		public IEnumerable<IToolPlugin> Plugins
		{
			get
			{
				return mPlugins;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ToolPluginsRegistry"/> class using the provided parameters.
		/// </summary>
		/// <param name="plugins">A collection of tool plugins.</param>
		public ToolPluginsRegistry(IEnumerable<IToolPlugin> plugins)
		{
			mPlugins = plugins.ToImmutableList();
		}

		/// <summary>
		/// Initializes tool plugins that are currently registered in this instance of registry.
		/// </summary>
		/// <remarks>
		/// Plugins that request to be removed will no longer be included in the <see cref="Plugins"/> collection.
		/// </remarks>
		public void InitializeToolPlugins()
		{
			// Iterates the list captured at loop start; removals made by InitializeToolPlugin
			// replace mPlugins with a new list and do not disturb this enumeration.
			foreach (var plugin in mPlugins)
				InitializeToolPlugin(plugin);
		}

		/// <summary>
		/// Adds the tool plugin to the collection of availabe tool plugins and immediately initializes it.
		/// </summary>
		/// <param name="toolPlugin">Instance of tool plugin to be added and initialized.</param>
		/// <returns>
		/// <see langword="true"/> if the tool plugin instance has been added to the collection;
		/// otherwise, <see langword="false"/>.
		/// </returns>
		public bool RegisterToolPlugin(IToolPlugin toolPlugin)
		{
			// Duplicate registration returns false without initializing again, so a plugin is
			// initialized once per registration.
			if (mPlugins.Contains(toolPlugin))
				return false;

			mPlugins = mPlugins.Add(toolPlugin);
			// Added before initializing so that a Discard result can take it straight back
			// out; the method still returns true in that case.
			InitializeToolPlugin(toolPlugin);

			return true;
		}

		/// <summary>
		/// Removes the tool plugin instance from the availabe tool plugins collection.
		/// </summary>
		/// <param name="toolPlugin">Instance of tool plugin to be removed.</param>
		/// <returns>
		/// <see langword="true"/> if the tool plugin instance has been removed from the collection;
		/// otherwise, <see langword="false"/>.
		/// </returns>
		/// <remarks>
		/// It is possible that the plugin instance will not be removed from the collection of available
		/// plugins in a case when the instance does not exist in the collection (e.g. it has previously been removed).
		/// </remarks>
		public bool UnregisterToolPlugin(IToolPlugin toolPlugin)
		{
			if (!mPlugins.Contains(toolPlugin))
				return false;

			mPlugins = mPlugins.Remove(toolPlugin);
			return true;
		}

		/// <summary>
		/// Initializes the tool plugin instances that have been registered in this registry.
		/// </summary>
		/// <param name="plugin">The plugin instance to be initialized.</param>
		private void InitializeToolPlugin(IToolPlugin plugin)
		{
			try
			{
				// Initialize may ask to be dropped; removal only swaps the registry's list, so
				// callers holding an earlier Plugins snapshot still see the plugin.
				var initResult = plugin.Initialize();
				if (initResult == PluginInitResult.Discard)
					mPlugins = mPlugins.Remove(plugin);
			}
			catch (Exception ex)
			{
				// A throwing plugin is logged and kept in the list rather than removed, and the
				// remaining plugins still get initialized.
				Log.Error(ex, "Error while initializing tool plugin {0}", plugin.DisplayName);
			}
		}
	}
}
