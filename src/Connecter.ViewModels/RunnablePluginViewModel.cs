/*
 * Presents one runnable plugin as a menu entry whose visibility and runnability come from the
 * plugin's Availability, read in the constructor and again by RefreshStatus. The run command does
 * nothing unless CanRunPlugin is set. Otherwise it raises BeforeRunPlugin, runs the plugin, logs
 * any exception it throws, and then raises AfterRunPlugin, so both events fire even when the
 * plugin fails.
 */
namespace Connecter.ViewModels {
	using sybelio.Diagnostics;
	using sybelio.Presentation.WPF.Commands;
	using System;
	using System.Windows.Input;
	using Connecter.Extensibility;

	internal class RunnablePluginViewModel : BaseViewModel, IOrderable {
		private bool mCanRunPlugin;
		private bool mIsVisible;
		private DelegateCommand mRunPluginCommand;

		public RunnablePluginViewModel(IRunnablePlugin plugin) {
			Plugin = plugin;
			mRunPluginCommand = new DelegateCommand(RunPluginCommandAction);
			RefreshStatus();
		}


		public IRunnablePlugin Plugin { get; private set; }

		public bool CanRunPlugin {
			get { return mCanRunPlugin; }
			set {
				if (mCanRunPlugin == value) {
					return;
				}
				mCanRunPlugin = value;
				OnPropertyChanged("CanRunPlugin");
			}
		}

		public bool IsVisible {
			get { return mIsVisible; }
			set {
				if (mIsVisible == value) {
					return;
				}
				mIsVisible = value;
				OnPropertyChanged("IsVisible");
			}
		}

		public ICommand RunPluginCommand {
			get { return mRunPluginCommand; }
		}

		private void RunPluginCommandAction() {
			if (CanRunPlugin == false) {
				return;
			}
			RaiseBeforeRunPlugin();
			try {
				Plugin.Run();
			} catch (Exception e) {
				Log.Error(e, "Error while running tool plugin {0}", PluginDisplayName);
			}
			RaiseAfterRunPlugin();
		}

		public double OrderingPriority {
			get { return Plugin.OrderingPriority; }
		}

		public string PluginDisplayName {
			get { return Plugin.DisplayName; }
		}

		public event EventHandler BeforeRunPlugin;
		public event EventHandler AfterRunPlugin;

		internal void RefreshStatus() {
			// Availability is read once so that both flags come from the same value, even if the
			// plugin's answer changes between reads.
			var availability = Plugin.Availability;
			RefreshCanRunPlugin(availability);
			RefreshIsAvailable(availability);
		}

		private void RefreshCanRunPlugin(PluginAvailability availability) {
			// Only Enabled can run; a plugin can be visible but not runnable.
			CanRunPlugin = availability == PluginAvailability.Enabled;
		}

		private void RefreshIsAvailable(PluginAvailability availability) {
			IsVisible = availability != PluginAvailability.NotAvailable;
		}

		private void RaiseBeforeRunPlugin() {
			// Copying the delegate to a local before the null check means a handler removed
			// between the check and the call cannot leave a null delegate being invoked.
			EventHandler handlers = BeforeRunPlugin;
			if (handlers != null) {
				handlers(this, EventArgs.Empty);
			}
		}

		private void RaiseAfterRunPlugin() {
			var handlers = AfterRunPlugin;
			if (handlers != null) {
				handlers(this, EventArgs.Empty);
			}
		}
	}
}
