/*
 * Launches Max processes for dedicated instances, building the command line from startup-option
 * flags, extra arguments and an optional startup script. StartAsync picks the start info in
 * priority order. First come developer settings chosen in a settings dialog, asked for only when
 * the data is a StartNewMax with AddDevOptions set. Next comes a start info passed in as the
 * additional data. Last come defaults that run the bridge script minimized, silent and without a
 * splash screen. The chosen info passes through the Start overloads down to Process.Start, and the
 * new process comes back as a successful result.
 */
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Services;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal class MaxProcessStarter : IDedicatedInstanceStarter
    {
        private readonly ISettingsDialog mSettingsDialog;

        /// <summary>
        /// Kept across calls, so the settings dialog gets the same settings object every time.
        /// </summary>
        private MaxStartupSettings mLastDevStartupSettingsShownInDialog;
        /// <summary>
        /// Kept across calls: once set, later starts reuse these settings even without the
        /// developer flag. It goes back to null only when a developer dialog is cancelled.
        /// </summary>
        private MaxStartupSettings mLastUsedDevStartupSettings;

        public MaxProcessStarter(ISettingsDialog settingsDialog)
        {
            mSettingsDialog = settingsDialog;
        }

        public async Task<StartDedicatedInstanceResult> StartAsync(FilePath exeFilePath, IDedicatedInstanceStarterAdditionalData additionalData)
        {
            MaxProcessStartInfo startInfo = null;

            if (ShouldShowDevOptions(additionalData))
            {
                // Because of ConfigureAwait(false), the rest of StartAsync, including
                // Process.Start, may continue off the caller's context.
                mLastUsedDevStartupSettings = await GetMaxStartupSettingsForDevsAsync().ConfigureAwait(false);
            }

            if (mLastUsedDevStartupSettings != null)
            {
                // Developer start info carries no script path, so no script argument is added.
                startInfo = new MaxProcessStartInfo(exeFilePath,
                                                    mLastUsedDevStartupSettings.ToMaxStartupOptions(),
                                                    mLastUsedDevStartupSettings.AdditionalArgs,
                                                    null);
            }

            if (startInfo == null)
            {
                startInfo = GetStartInfo(exeFilePath, additionalData);
            }

            var maxProcess = Start(startInfo);

            return StartDedicatedInstanceResult.Successful(maxProcess);
        }

        private MaxProcessStartInfo GetStartInfo(FilePath exeFilePath, IDedicatedInstanceStarterAdditionalData additionalData)
        {
            // Covers callers that pass a complete MaxProcessStartInfo; any other data, StartNewMax
            // included, gets the defaults.
            if (additionalData != null && additionalData is MaxProcessStartInfo)
            {
                return (MaxProcessStartInfo)additionalData;
            }

            return GetDefaultStartInfo(exeFilePath);
        }

        private Process Start(MaxProcessStartInfo startInfo)
        {
            return Start(startInfo.ProcessPath,
                         startInfo.StartupOptions,
                         startInfo.ScriptFilePath,
                         startInfo.AdditonalArgs);
        }

        private Process Start(FilePath exeFilePath, MaxStartupOptions startupOptions, FilePath scriptFilePath, string additionalArgs)
        {
            // For NoSplash|Silent|Minimized, BuildArgs gives "-q -silent -mi"; extra args "x" then
            // make it "-q -silent -mi x".
            var args = BuildArgs(startupOptions);
            if (StringUtil.IsNotNullOrEmpty(additionalArgs))
            {
                args += string.Format(" {0}", additionalArgs);
                args.Trim();
            }

            if (scriptFilePath.IsNotNullOrEmpty())
            {
                // With no other arguments, the script switch becomes the whole command line, after
                // a leading space.
                if (StringUtil.IsNullOrEmpty(args))
                {
                    args = string.Format(" {0}", GetScriptArgs(scriptFilePath));
                }
                else
                {
                    args += string.Format(" {0}", GetScriptArgs(scriptFilePath));
                }
            }

            return Start(exeFilePath, args);
        }

        private Process Start(FilePath exeFilePath, string args)
        {
            //// NOTE: Args: http://docs.autodesk.com/3DSMAX/14/ENU/3ds-Max-Programming-Help/files/GUID-E2CADC80-8897-42E2-BEE3-8E887C8192B3-htm.html
            var info = new ProcessStartInfo(exeFilePath.FullPath, args);
            return Process.Start(info);
        }

        private string GetScriptArgs(FilePath scriptFilePath)
        {
            // Produces -mxs followed by one double-quoted command, fileIn @ plus the script path
            // wrapped in backslash-escaped quotes. Under usual Windows argument parsing this stays
            // a single argument.
            return string.Format("-mxs \"fileIn @\\\"{0}\\\"\"", scriptFilePath);
        }

        private string BuildArgs(MaxStartupOptions options)
        {
            // None yields an empty string. Other flags are emitted in the fixed order q, silent,
            // mi, s, however they were combined.
            if (options == MaxStartupOptions.None)
                return string.Empty;

            var sb = new StringBuilder();
            if (options.HasFlag(MaxStartupOptions.NoSplash))
            {
                sb.Append(" -q");
            }

            if (options.HasFlag(MaxStartupOptions.Silent))
            {
                sb.Append(" -silent");
            }

            if (options.HasFlag(MaxStartupOptions.Minimized))
            {
                sb.Append(" -mi");
            }

            if (options.HasFlag(MaxStartupOptions.Server))
            {
                sb.Append(" -s");
            }

            // Trim drops the space added before the first switch.
            return sb.ToString().Trim();
        }

        private MaxProcessStartInfo GetDefaultStartInfo(FilePath exeFilePath)
        {
            var maxStartupOptions = MaxStartupOptions.NoSplash | MaxStartupOptions.Minimized | MaxStartupOptions.Silent;
            return new MaxProcessStartInfo(exeFilePath, maxStartupOptions, MaxIntegrationSettings.BridgeScriptFilePath);
        }

        private bool ShouldShowDevOptions(IDedicatedInstanceStarterAdditionalData additionalData)
        {
            // False for null, for other data types, and for a StartNewMax without the flag.
            return additionalData != null && additionalData is StartNewMax && ((StartNewMax)additionalData).AddDevOptions;
        }

        private async Task<MaxStartupSettings> GetMaxStartupSettingsForDevsAsync()
        {
            var dialogResult = await ShowSettingsDialogForDevsAsync().ConfigureAwait(false);
            if (dialogResult.UserChoice == DialogUserChoice.Cancel)
            {
                // Returning null here clears any stored developer settings back in StartAsync.
                return null;
            }

            return SettingsDialogPresenterServiceExtensions.GetSettings<MaxStartupSettings>(dialogResult);
        }

        private async Task<SettingsDialogResult> ShowSettingsDialogForDevsAsync()
        {
            //// NOTE: Big no-no constructing new settings instance.
            if (mLastDevStartupSettingsShownInDialog == null)
            {
                mLastDevStartupSettingsShownInDialog = new MaxStartupSettings();
            }

            // The same settings object is passed on every developer start, so the dialog is always
            // built from it.
            return await mSettingsDialog.ShowDialogAsync(new SettingsDialogOptions(mLastDevStartupSettingsShownInDialog) { Title = "Select startup options for DEVS" }).ConfigureAwait(false);
        }
    }
}
