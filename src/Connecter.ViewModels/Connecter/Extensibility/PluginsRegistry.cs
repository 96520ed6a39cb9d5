/*
 * Keeps the runnable plugins in an immutable list that is replaced, not changed in place, on every
 * add or remove. Each plugin's Initialize runs through InitializePlugin, which drops plugins that
 * return Discard or throw. InitializePlugins handles the set passed to the constructor,
 * RegisterPlugin adds and initializes one plugin at a time, and UnregisterPlugin only removes.
 * Plugins exposes whichever list instance is current at the time of the call.
 */
namespace Connecter.Extensibility {
	using sybelio.Collections;
	using System;
	using System.Collections.Generic;
	using System.Collections.Immutable;
	using System.Linq;
	using sybelio.Diagnostics;

	internal class PluginsRegistry {
		private ImmutableList<IRunnablePlugin> mPlugins;

		public PluginsRegistry(IEnumerable<IRunnablePlugin> plugins) {
			mPlugins = plugins.ToImmutableList();
		}

		public void InitializePlugins() {
			// The local copy keeps the loop on the list as it was at the start, so removals made
			// by InitializePlugin reassign mPlugins without disturbing the enumeration.
			var snapshot = mPlugins;
			foreach (IRunnablePlugin plugin in snapshot) {
				InitializePlugin(plugin);
			}
		}

		public bool RegisterPlugin(IRunnablePlugin plugin) {
			if (mPlugins.Contains(plugin)) {
				return false;
			}
			mPlugins = mPlugins.Add(plugin);
			InitializePlugin(plugin);
			return true;
		}

		/// <summary>
		/// A plugin that returns Discard or throws during Initialize is dropped from the registry,
		/// so RegisterPlugin can return true for a plugin that is no longer listed.
		/// </summary>
		private void InitializePlugin(IRunnablePlugin plugin) {
			try {
				PluginInitResult initResult = plugin.Initialize();
				if (initResult == PluginInitResult.Discard) {
					mPlugins = mPlugins.Remove(plugin);
				}
			} catch (Exception e) {
				Log.Error(e, "Error while initializing tool plugin {0}", plugin.DisplayName);
				mPlugins = mPlugins.Remove(plugin);
			}
		}

		public bool UnregisterPlugin(IRunnablePlugin plugin) {
			if (mPlugins.Contains(plugin) == false) {
				return false;
			}
			mPlugins = mPlugins.Remove(plugin);
			return true;
		}

		public IEnumerable<IRunnablePlugin> Plugins {
			get {
				return mPlugins;
			}
		}
	}
}
