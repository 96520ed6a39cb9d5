using System;
using System.Windows.Input;
using Connecter.Extensibility;
using sybelio.Presentation.WPF.Commands;
using sybelio.Diagnostics;

namespace Connecter.ViewModels
{
	/// <summary>
	/// View model that manages the data and interaction model of a single tool plugin.
	/// </summary>
	internal class ToolPluginViewModel : BaseViewModel
	{
		#region Private data members

		private DelegateCommand mRunToolPluginCommand;

		#endregion // Private data members

		#region Public events

		/// <summary>
		/// Occurs before the tool plugin is being ran via <see cref="RunToolPluginCommand"/>.
		/// </summary>
		public event EventHandler BeforeRunToolPlugin;
		/// <summary>
		/// Occurs after the tool plugin ended runn via <see cref="RunToolPluginCommand"/>.
		/// </summary>
		public event EventHandler AfterRunToolPlugin;

		#endregion // Public events

		#region Public properties

		/// <summary>
		/// Gets the ordering priority of the current instance of tool plugin.
		/// </summary>
		/// <remarks>
		/// While different instances can report different ordering priority, it is recommended
		/// to use this only when grouping the tools according to their natural ordering. Bear in mind
		/// that ordering the tools of same priority using this operation can result in possibly different
		/// orders.
		/// </remarks>
		public double OrderingPriority
		{
			get { return ToolPlugin.OrderingPriority; }
		}

		/// <summary>
		/// Gets the tool plugin instance that is represented by this view model.
		/// </summary>
		public IToolPlugin ToolPlugin { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the it is possible to run the tool or not.
		/// </summary>
		public bool CanRunTool
		{
			// Availability has at least three states: Available runs, NotAvailable hides, and any
			// other value shows the tool but cannot run it.
			get { return ToolPlugin.Availability == ToolPluginAvailability.Available; }
		}

		/// <summary>
		/// Gets a value indicating whether the tool is visible.
		/// </summary>
		public bool IsAvailable
		{
			get { return ToolPlugin.Availability != ToolPluginAvailability.NotAvailable; }
		}

		/// <summary>
		/// Gets the command that will try run the managed instance of <see cref="IToolPlugin"/>.
		/// </summary>
		public ICommand RunToolPluginCommand
		{
			get { return mRunToolPluginCommand; }
		}

		#endregion // Public properties

		#region Private methods

		/// <summary>
		/// Implementation of command to be executed during command from <see cref="RunToolPluginCommand"/> is invoked.
		/// </summary>
		private void RunToolPluginAction()
		{
			// The command itself is always executable, so availability is checked here instead; a
			// run that is not Available is silently ignored and neither event fires.
			if (!CanRunTool)
				return;

			RaiseBeforeRunToolPlugin();

			try
			{
				ToolPlugin.Run();
			}
			catch (Exception ex)
			{
				// Exceptions from the plugin are logged and swallowed so AfterRunToolPlugin is
				// always raised once BeforeRunToolPlugin was, keeping the pair balanced.
				Log.Error(ex, "Error while running tool plugin {0}", PluginDisplayName);
			}

			RaiseAfterRunToolPlugin();
		}

		/// <summary>
		/// Determines whether the command from <see cref="RunToolPluginCommand"/> can be executed; always allows it.
		/// </summary>
		private bool CanRunToolPlugin()
		{
			return true;
		}

		/// <summary>
		/// Gets the display name of the tool plugin defined by <see cref="ToolPlugin"/>.
		/// </summary>
		public string PluginDisplayName
		{
			get { return ToolPlugin.DisplayName; }
		}

		#endregion // Private methods

		/// <summary>
		/// Initializes a new instance of the <see cref="ToolPluginViewModel"/> class using the provided parameters.
		/// </summary>
		/// <param name="plugin">The instance of <see cref="IToolPlugin"/> to be managed by this instance.</param>
		public ToolPluginViewModel(IToolPlugin plugin)
		{
			ToolPlugin = plugin;
			// The plugin holds a reference to this view model through this subscription until
			// OnDispose removes it.
			ToolPlugin.AvailabilityChanged += OnPluginAvailabilityChangedEventHandler;

			mRunToolPluginCommand =
				new DelegateCommand(RunToolPluginAction, CanRunToolPlugin);
		}

		/// <summary>
		/// Raises the <see cref="BeforeRunToolPlugin"/> event.
		/// </summary>
		private void RaiseBeforeRunToolPlugin()
		{
			BeforeRunToolPlugin?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raises the <see cref="AfterRunToolPlugin"/> event.
		/// </summary>
		private void RaiseAfterRunToolPlugin()
		{
			AfterRunToolPlugin?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// An event handler to be subscribed to <see cref="IToolPlugin.AvailabilityChanged"/> event.
		/// </summary>
		/// <param name="sender">A sender of event.</param>
		/// <param name="e">Event data.</param>
		private void OnPluginAvailabilityChangedEventHandler(object sender, EventArgs e)
		{
			// Both properties derive from Availability, so any availability change must notify
			// both.
			OnPropertyChanged(nameof(CanRunTool));
			OnPropertyChanged(nameof(IsAvailable));
		}

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		protected override void OnDispose()
		{
			ToolPlugin.AvailabilityChanged -= OnPluginAvailabilityChangedEventHandler;
		}
	}
}
