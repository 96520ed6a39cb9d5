/*
 * Tool plugin that opens the FreeImage configuration dialog, either from its Run entry or from the
 * Ctrl+E shortcut it registers at initialization.
 */
namespace Connecter.Model.FreeImageThumbnailReader
{
	using System.ComponentModel.Composition;
	using System.Windows.Input;
	using Connecter.Extensibility;
	using Connecter.Input;
	using Connecter.Services;

	internal class FreeImageConfigurationToolPlugin : ToolPluginBase
	{
		private readonly IKeyboardService mKeyboardService;
		private readonly IMultiFieldTextInputDialog mMultiFieldTextInputDialog;

		[ImportingConstructor]
		public FreeImageConfigurationToolPlugin(IKeyboardService keyboardService, IMultiFieldTextInputDialog multiFieldTextInputDialog)
			: base("(INT) EXR Configurator (Ctrl + E)", PluginAvailability.Enabled, double.MaxValue)
		{
			mKeyboardService = keyboardService;
			mMultiFieldTextInputDialog = multiFieldTextInputDialog;
		}

		/// <summary>
		/// Registers the Ctrl+E handler, which only calls Run, and returns Keep.
		/// </summary>
		public override PluginInitResult Initialize()
		{
			mKeyboardService.RegisterHandler(Key.E, ModifierKeys.Control, OnShowKeyCombinationHandler);
			return PluginInitResult.Keep;
		}

		public override void Run()
		{
			// A new action is built on each run, so the dialog is always filled from the
			// configuration current at that moment.
			var action = new ConfigureFreeImageAction(mMultiFieldTextInputDialog);
			action.Execute();
		}

		private void OnShowKeyCombinationHandler()
		{
			Run();
		}
	}
}
