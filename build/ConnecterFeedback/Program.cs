// Written for the build: the start of ConnecterFeedback.exe, the problem reporter that Connecter
// starts from its own folder. Connecter hands over either its working directory, where it wrote
// the report data (005 Feedbacker: /deldatafile /workingdir="""dir""", the data file
// Settings.DataFileName), or only its logs folder (003 Feedbacker.Open: [/crashmode]
// /logsdir="""dir"""). The user types the message and e-mail in FeedbackWindow, and the report
// goes out through 023's FeedbackSender to the service of the FeedbackServiceUrl setting.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using sybelio.Feedback.Services;

[assembly: InternalsVisibleTo("Connecter.Tests")]

namespace sybelio.Feedback
{
    internal static class Program
    {
        /// <summary>
        /// Returns 2 when the arguments hand over nothing to report on.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            var data = ReadHandedOverData(args);
            if (data == null)
            {
                return 2;
            }

            Settings.FeedbackServiceUrl = ConfigurationManager.AppSettings["FeedbackServiceUrl"];
            return new Application().Run(new FeedbackWindow(data));
        }

        /// <summary>
        /// The report data Connecter handed over, or null when the arguments name neither a working
        /// directory nor a logs folder.
        /// </summary>
        internal static FeedbackerData ReadHandedOverData(string[] args)
        {
            var arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var arg in args)
            {
                if (!arg.StartsWith("/"))
                {
                    return null;
                }
                // /name="""path""" comes in as /name="path" (or /name=path): the quotes only keep
                // a path with spaces in one argument.
                var separator = arg.IndexOf('=');
                if (separator < 0)
                {
                    arguments[arg.Substring(1)] = string.Empty;
                }
                else
                {
                    arguments[arg.Substring(1, separator - 1)] = arg.Substring(separator + 1).Trim('"');
                }
            }

            string directory;
            if (arguments.TryGetValue("workingdir", out directory))
            {
                // Connecter still starts the program when it could not write the data file.
                FeedbackerData data = null;
                string dataFilePath = Path.Combine(directory, Settings.DataFileName);
                if (FileService.Exists(dataFilePath))
                {
                    data = JsonConvert.DeserializeObject<FeedbackerData>(FileService.ReadTextFromFile(dataFilePath));
                    if (arguments.ContainsKey("deldatafile"))
                    {
                        FileService.DeleteFile(dataFilePath);
                    }
                }
                data = data ?? new FeedbackerData();
                data.WorkingDirectory = directory;
                return data;
            }

            if (arguments.TryGetValue("logsdir", out directory))
            {
                return new FeedbackerData
                {
                    LogsDirectoryFullPath = directory,
                    FeedbackType = arguments.ContainsKey("crashmode") ? FeedbackType.Crash : FeedbackType.IssueReport
                };
            }

            return null;
        }

        /// <summary>
        /// Sends the report with the app's logs and the chosen integration's, then remembers the
        /// e-mail and the integration input in the working directory for the next report.
        /// </summary>
        internal static async Task SendAsync(FeedbackerData data, string message, string email, IntegrationData integration)
        {
            string subject = data.FeedbackType == FeedbackType.Crash ? Settings.CrashReportMailSubject : Settings.ProblemReportMailSubject;
            await new FeedbackSender(message, email, subject, data.LogsDirectoryFullPath, data, integration).SendAsync();

            if (data.WorkingDirectory != null)
            {
                StoredSettingsProvider.StoreSettings(data.WorkingDirectory, new StoredSettings
                {
                    UserEmail = email,
                    IntegrationUserInput = new IntegrationUserInput
                    {
                        DisplayName = integration.Integration.DisplayName,
                        Version = integration.Version,
                        Renderer = integration.Renderer
                    }
                });
            }
        }
    }
}
