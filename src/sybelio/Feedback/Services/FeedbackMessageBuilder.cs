/*
 * Builds the plain-text body of a feedback report from the user's input, the feedbacker and
 * integration data, and machine details read from EnvironmentService. Build writes five sections
 * in a fixed order, each followed by a blank line: email, user message, integration, workspace and
 * user, then Windows and hardware. The log-listing helpers turn two CollectLogsResult values into
 * an attachment summary. In that summary, failures and exceptions become ERROR text rather than
 * thrown errors.
 */
using System;
using System.Text;
using System.Linq;
using System.IO;
using sybelio.Windows;

namespace sybelio.Feedback.Services
{
    internal class FeedbackMessageBuilder
    {
        private readonly string mUserMessage;
        private readonly string mUserEmail;
        private readonly FeedbackerData mFeedbackerData;
        private readonly IntegrationData mIntegrationData;
        private readonly CollectLogsResult mCollectConnecterLogsResult;
        private readonly CollectLogsResult mCollectIntegrationLogsResult;

        /// <summary>
        /// Nothing is checked here; a null feedbackData or integrationData, or a null Integration,
        /// surfaces as a NullReferenceException only when Build reaches the section that reads it.
        /// </summary>
        public FeedbackMessageBuilder(
            string userMessage,
            string userEmail,
            FeedbackerData feedbackData,
            IntegrationData integrationData,
            CollectLogsResult collectConnecterLogsResult,
            CollectLogsResult collectIntegrationLogsResult)
        {
            mUserMessage = userMessage;
            mUserEmail = userEmail;
            mFeedbackerData = feedbackData;
            mIntegrationData = integrationData;
            mCollectConnecterLogsResult = collectConnecterLogsResult;
            mCollectIntegrationLogsResult = collectIntegrationLogsResult;
        }

        /// <summary>
        /// Each pair of AppendLine calls ends the section's last line and then leaves a blank one,
        /// e.g. "user email: x" + newline + newline + message, and the text ends with two line
        /// breaks.
        /// </summary>
        public string Build()
        {
            StringBuilder result = new StringBuilder();

            AppendUserEmail(result);
            result.AppendLine();
            result.AppendLine();

            AppenUserMessage(result);
            result.AppendLine();
            result.AppendLine();

            AppendIntegrationText(result);
            result.AppendLine();
            result.AppendLine();

            AppendWorkspaceAndUserText(result);
            result.AppendLine();
            result.AppendLine();

            AppendWindowsAndHardwareText(result);
            result.AppendLine();
            result.AppendLine();

            return result.ToString();
        }

        private void AppendUserEmail(StringBuilder result)
        {
            // A null email renders as nothing, giving "user email: " with an empty value.
            result.AppendFormat("user email: {0}", mUserEmail);
        }

        private void AppenUserMessage(StringBuilder result)
        {
            result.Append(mUserMessage);
        }

        private void AppendIntegrationText(StringBuilder result)
        {
            // Version and Renderer are added only when non-empty, e.g. "Integration X version 2
            // renderer Y" or just "Integration X".
            result.AppendFormat("Integration {0}", mIntegrationData.Integration.DisplayName);
            if (!string.IsNullOrEmpty(mIntegrationData.Version))
            {
                result.AppendFormat(" version {0}", mIntegrationData.Version);
            }
            if (!string.IsNullOrEmpty(mIntegrationData.Renderer))
            {
                result.AppendFormat(" renderer {0}", mIntegrationData.Renderer);
            }
        }

        /// <summary>
        /// Later pieces carry the " | " separator themselves. With type T, name N and user U the
        /// line reads "workspace type: T | workspace name: N | user name: U". If the type is empty,
        /// the line begins with " | ".
        /// </summary>
        private void AppendWorkspaceAndUserText(StringBuilder result)
        {
            var ws = mFeedbackerData.WorkspaceInfo;
            if (ws != null)
            {
                if (!string.IsNullOrEmpty(ws.Type))
                {
                    result.AppendFormat("workspace type: {0}", ws.Type);
                }

                if (!string.IsNullOrEmpty(ws.Name))
                {
                    result.AppendFormat(" | workspace name: {0}", ws.Name);
                }
            }

            var ui = mFeedbackerData.UserInfo;
            if (ui != null)
            {
                if (!string.IsNullOrEmpty(ui.Name))
                {
                    result.AppendFormat(" | user name: {0}", ui.Name);
                }
            }
        }

        private void AppendWindowsAndHardwareText(StringBuilder result)
        {
            // OS, CPU and RAM each end their own line; the GPU line has no break because Build
            // adds the section break.
            var osDescription = EnvironmentService.GetOSInfo().FullDescription;
            result.AppendFormat("{0}", osDescription);
            result.AppendLine();

            var cpuName = EnvironmentService.GetProcessorInfo().Name;
            result.AppendFormat("{0}", cpuName);
            result.AppendLine();

            var ramGB = EnvironmentService.GetRAMInfo().GetRAMInGB();
            // The value is formatted with the current culture, e.g. 16 gives "16 GB RAM".
            result.AppendFormat("{0} GB RAM", ramGB);
            result.AppendLine();

            var gpuName = EnvironmentService.GetGPUInfo().Name;
            result.AppendFormat("{0}", gpuName);
        }

        /// <summary>
        /// Lists connecter results, then integration results, under one heading, and ends with a
        /// blank line.
        /// </summary>
        private void AppendLogsText(StringBuilder result)
        {
            result.Append("Logs attached:");
            result.AppendLine();

            AppendAttachedLogsInfo(result, mCollectConnecterLogsResult);
            AppendAttachedLogsInfo(result, mCollectIntegrationLogsResult);

            result.AppendLine();
            result.AppendLine();
        }

        /// <summary>
        /// Order of checks: a failed collection prints its error, otherwise any results are listed,
        /// otherwise an INFO line is written. Any exception, including from a null argument, is
        /// written into the text so message building continues.
        /// </summary>
        private void AppendAttachedLogsInfo(StringBuilder result, CollectLogsResult collectLogsResult)
        {
            try
            {
                if (collectLogsResult.HasFailed)
                {
                    result.AppendFormat("ERROR: {0}", collectLogsResult.ErrorMessage);
                }
                else if (collectLogsResult.CollectLogResults.Any())
                {
                    var message = BuildLogsMessage(collectLogsResult.CollectLogResults);
                    result.Append(message);
                }
                else
                {
                    result.Append("INFO: there are no log files in logs dir");
                }
            }
            catch (Exception exc)
            {
                result.AppendFormat("ERROR: exception occured while attaching logs: {0}", exc.Message);
            }
        }

        /// <summary>
        /// Names come from LogCopyFileFullPath, so the copied file's name is shown. A successful
        /// entry ends with a line break, while a failed one starts a new line with an ERROR note.
        /// </summary>
        private string BuildLogsMessage(System.Collections.Generic.IEnumerable<CollectLogResult> collectLogResults)
        {
            StringBuilder result = new StringBuilder();
            string logFileNameWithExtension;
            foreach (var collectLogResult in collectLogResults)
            {
                logFileNameWithExtension = Path.GetFileName(collectLogResult.LogCopyFileFullPath);
                if (collectLogResult.IsSuccessful)
                {
                    result.AppendLine(logFileNameWithExtension);
                }
                else
                {
                    result.AppendLine();
                    result.AppendFormat("ERROR: {0} was NOT copied to temp dir!", logFileNameWithExtension);
                }
            }
            return result.ToString();
        }
    }
}
