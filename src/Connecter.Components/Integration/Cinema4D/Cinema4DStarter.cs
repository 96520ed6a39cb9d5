/*
 * Starts a Cinema4D executable as a hidden process with no window and returns the started process
 * in a successful result. When additional data is given, it first shows a settings dialog in which
 * the user can edit the command-line arguments. OK uses the edited arguments; any other choice
 * uses the default arguments.
 */
using Connecter.IO;
using Connecter.Services;

using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Connecter.Components.Integration.Cinema4D
{
    class Cinema4DStarter : IDedicatedInstanceStarter
    {
        private readonly ISettingsDialog mSettingsDialog;

        public Cinema4DStarter( ISettingsDialog settingsDialog )
        {
            mSettingsDialog = settingsDialog;
        }

        public async Task<StartDedicatedInstanceResult> StartAsync(FilePath exeFilePath, IDedicatedInstanceStarterAdditionalData additionalData)
        {
            // ConfigureAwait(false) lets the code after the await run without returning to the
            // caller's synchronization context.
            var commandLineArgs = await GetCommandLineArgsAsync( additionalData ).ConfigureAwait( continueOnCapturedContext: false );
            var startInfo =
                new ProcessStartInfo()
                {
                    Arguments = commandLineArgs,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    FileName = exeFilePath.FullPath
                }
            ;
            // Errors from Process.Start are not caught here; they reach the caller through the
            // returned task.
            var process = Process.Start( startInfo );
            return StartDedicatedInstanceResult.Successful( process );
        }

        private async Task<string> GetCommandLineArgsAsync( IDedicatedInstanceStarterAdditionalData additionalData )
        {
            // Any non-null additional data shows the dialog; its type and contents are not
            // checked.
            if ( additionalData == null )
            {
                return "-nogui -dc_dedicated";
            }

            var settings = new Cinema4DStartSettings();
            var result = await ShowSettingsDialogAsync( settings ).ConfigureAwait( continueOnCapturedContext: false );

            // Any choice other than OK, including the "Use defaults" button, discards edits made
            // in the dialog.
            return
                result.UserChoice == DialogUserChoice.OK
                    ? settings.CommandLineArgs
                    : "-nogui -dc_dedicated";
        }

        private async Task<SettingsDialogResult> ShowSettingsDialogAsync(Cinema4DStartSettings settings)
        {
            var osOptions = new SettingsDialogOptions( "Cinema 4D startup settings", "SettingsIconGeometry", settings );
            // The OK button is labelled "Start" because confirming the dialog goes straight on to
            // starting the process.
            osOptions.OKButtonCaption = "Start";
            osOptions.CancelButtonCaption = "Use defaults";

            return await mSettingsDialog.ShowDialogAsync( osOptions ).ConfigureAwait( continueOnCapturedContext: false );
        }
    }
}
