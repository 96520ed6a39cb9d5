using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FeedbackServer;
using Newtonsoft.Json;
using sybelio.Feedback;
using sybelio.Feedback.Services;
using Xunit;

namespace Connecter.Tests.Sybelio
{
    /// <summary>
    /// The problem reporter's sender: it collects the app's and the integration's logs, builds the
    /// report and hands it to the feedback API, then removes every copy it made; and the start of the
    /// feedback program (ConnecterFeedback.exe) that reads what Connecter hands over and sends through it.
    /// </summary>
    public class FeedbackSenderTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "sybelio-feedback-" + Guid.NewGuid().ToString("N"));
        private readonly string mFeedbackFilePath = Path.Combine(Path.GetDirectoryName(typeof(FeedbackSender).Assembly.Location), "feedback.txt");

        public FeedbackSenderTests()
        {
            Directory.CreateDirectory(Path.Combine(mRoot, "logs"));
            Directory.CreateDirectory(Path.Combine(mRoot, "max"));
            WriteLog(Path.Combine(mRoot, "logs", "connecter_log_01.tx1"), "first", new DateTime(2020, 1, 1));
            WriteLog(Path.Combine(mRoot, "logs", "connecter_log_02.tx1"), "older", new DateTime(2019, 1, 1));
            WriteLog(Path.Combine(mRoot, "logs", "connecter_log_03.tx1"), "newest", new DateTime(2021, 1, 1));
            WriteLog(Path.Combine(mRoot, "logs", "other.txt"), "not a log", new DateTime(2022, 1, 1));
            WriteLog(Path.Combine(mRoot, "max", "render.log"), "render", new DateTime(2021, 1, 1));
        }

        public void Dispose()
        {
            Directory.Delete(mRoot, true);
            File.Delete(mFeedbackFilePath);
        }

        private static void WriteLog(string path, string text, DateTime lastWriteTime)
        {
            File.WriteAllText(path, text);
            File.SetLastWriteTime(path, lastWriteTime);
        }

        private FeedbackSender CreateSender(IFeedbackAPI api)
        {
            var data = new FeedbackerData
            {
                UserInfo = new UserInfo { Name = "Ann" },
                WorkspaceInfo = new WorkspaceInfo { Type = "Personal", Name = "Main" },
            };
            var integration = new IntegrationData
            {
                Integration = new IntegrationInfo
                {
                    DisplayName = "3ds Max",
                    Logs = new[] { new IntegrationLogInfo { FileFullPath = Path.Combine(mRoot, "max", "render.log") } }
                },
                Version = "2024"
            };

            var sender = new FeedbackSender("It stopped.", "ann@example.com", Settings.ProblemReportMailSubject, Path.Combine(mRoot, "logs"), data, integration);
            // The sender always builds the web service API; here the report goes elsewhere.
            typeof(FeedbackSender).GetField("mFeedbackAPI", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(sender, api);
            return sender;
        }

        [WindowsOnlyFact]
        public void A_report_is_written_through_the_file_api_with_the_chosen_logs()
        {
            CreateSender(new ToFileFeedbackAPI()).SendAsync().Wait();

            var lines = File.ReadAllLines(mFeedbackFilePath);
            Assert.Equal("Problem report", lines[0]);
            Assert.Contains("user email: ann@example.com", lines);
            Assert.Contains("It stopped.", lines);
            Assert.Contains("Integration 3ds Max version 2024", lines);
            Assert.Contains("workspace type: Personal | workspace name: Main | user name: Ann", lines);

            // The integration's logs come zipped and first; of the app's three logs the limit of
            // two keeps the alphabetically first and the newest.
            var attached = lines.Skip(lines.Length - 3).ToArray();
            Assert.Equal(new[] { "3dsMaxLogs.zip", "connecter_log_01.tx1", "connecter_log_03.tx1" }, attached);

            // The zip made in the temp folder is gone after sending.
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "3dsMaxLogs.zip")));
        }

        [WindowsOnlyFact]
        public void A_refused_report_fails_with_the_server_message_and_still_removes_the_copies()
        {
            var api = new RefusingFeedbackAPI();

            var error = Assert.Throws<AggregateException>(() => CreateSender(api).SendAsync().Wait());

            Assert.Equal("quota exceeded", error.InnerException.Message);
            Assert.Equal(new[] { "3dsMaxLogs.zip", "connecter_log_01.tx1", "connecter_log_03.tx1" }, api.Sent.logs.Select(l => l.filename));
            Assert.Equal("newest", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(api.Sent.logs[2].content)));
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "3dsMaxLogs.zip")));
            // The originals are left as they were.
            Assert.Equal(4, Directory.GetFiles(Path.Combine(mRoot, "logs")).Length);
        }

        [Fact]
        public void The_collected_logs_are_written_through_the_file_api()
        {
            // The sender's steps without its message builder, whose OS and hardware section needs
            // WMI: the app's logs limited to two, the integration's zipped, sent to the file.
            var appLogs = new LogsCollector(CollectLogsParams.ForLogsDir(Path.Combine(mRoot, "logs"), Settings.ConnectLogFileSearchPattern,
                Settings.MaxConnecterLogsToCollect, CollectLogsOptions.None)).Run();
            var integrationParams = CollectLogsParams.ForLogFilePaths(new[] { Path.Combine(mRoot, "max", "render.log") },
                Settings.MaxIntegrationLogsToCollect, Settings.CollectIntegrationLogsOptions);
            integrationParams.ArchiveFileName = "3ds Max Logs";
            var integrationLogs = new LogsCollector(integrationParams).Run();

            var paths = integrationLogs.CollectLogResults.Concat(appLogs.CollectLogResults).Select(r => r.LogCopyFileFullPath).ToList();
            var feedback = new FeedbackBuilder("It stopped.", Settings.ProblemReportMailSubject, paths).Build();
            var response = new ToFileFeedbackAPI().Send(feedback);

            Assert.Equal(-1, response.error);
            Assert.Equal(new[] { "Problem report", "", "It stopped.", "", "3dsMaxLogs.zip", "connecter_log_01.tx1", "connecter_log_03.tx1" },
                File.ReadAllLines(mFeedbackFilePath));
            // Zipping removed its own temp folder; the zip and the app logs' copies are left to the sender.
            Assert.False(Directory.Exists(integrationLogs.TempDirPath));
            Assert.Equal("newest", File.ReadAllText(paths[2]));
            File.Delete(paths[0]);
            Directory.Delete(appLogs.TempDirPath, true);
        }

        [Fact]
        public void Collecting_from_a_missing_logs_folder_fails_and_from_an_empty_one_gives_no_logs()
        {
            var missing = new LogsCollector(CollectLogsParams.ForLogsDir(Path.Combine(mRoot, "none"), "*.tx1", 2, CollectLogsOptions.None)).Run();
            Assert.True(missing.HasFailed);
            Assert.Empty(missing.CollectLogResults);

            Directory.CreateDirectory(Path.Combine(mRoot, "empty"));
            var empty = new LogsCollector(CollectLogsParams.ForLogsDir(Path.Combine(mRoot, "empty"), "*.tx1", 2, CollectLogsOptions.None)).Run();
            Assert.True(empty.IsSuccessful);
            Assert.Empty(empty.CollectLogResults);
            Assert.Null(empty.TempDirPath);
        }

        [Fact]
        public void Collecting_from_two_folders_of_which_one_is_missing_gives_the_logs_of_the_other()
        {
            var result = new LogsCollector(CollectLogsParams.ForLogsDirs(new[] { Path.Combine(mRoot, "none"), Path.Combine(mRoot, "max") }, "*.log", -1, CollectLogsOptions.None)).Run();
            try
            {
                Assert.True(result.IsSuccessful);
                Assert.Equal("render.log", Path.GetFileName(Assert.Single(result.CollectLogResults).LogCopyFileFullPath));
            }
            finally
            {
                Directory.Delete(result.TempDirPath, true);
            }
        }

        [Fact]
        public void Same_named_logs_from_two_folders_are_told_apart_by_their_folder_name()
        {
            Directory.CreateDirectory(Path.Combine(mRoot, "max2"));
            File.WriteAllText(Path.Combine(mRoot, "max2", "render.log"), "render 2");
            var prms = CollectLogsParams.ForLogFilePaths(new[] { Path.Combine(mRoot, "max", "render.log"), Path.Combine(mRoot, "max2", "render.log") }, -1, CollectLogsOptions.None);
            prms.AppendDirectoryNameToLogFileName = true;

            var result = new LogsCollector(prms).Run();
            try
            {
                Assert.Equal(new[] { "max_render.log", "max2_render.log" }, result.CollectLogResults.Select(r => Path.GetFileName(r.LogCopyFileFullPath)));
                Assert.All(result.CollectLogResults, r => Assert.True(r.IsSuccessful));
            }
            finally
            {
                Directory.Delete(result.TempDirPath, true);
            }
        }

        [Fact]
        public void The_program_reads_the_data_Connecter_hands_over_and_removes_its_file()
        {
            // 005 OpenFeedbackerAction writes the data file into the feedbacker's folder and starts the
            // program with /deldatafile /workingdir="""folder""", which the command line hands on as below.
            var handed = new Connecter.Components.Feedbacker.FeedbackerData
            {
                UserInfo = new Connecter.Components.Feedbacker.UserInfo { Name = "Ann", Email = "ann@example.com" },
                WorkspaceInfo = new Connecter.Components.Feedbacker.WorkspaceInfo { Type = "Hosted", Name = "Studio" },
                LogsDirectoryFullPath = Path.Combine(mRoot, "logs"),
                FeedbackType = Connecter.Components.Feedbacker.FeedbackType.IssueReport,
                Integrations = new[] { new Connecter.Components.Feedbacker.IntegrationInfo { DisplayName = "3ds Max", DisplayOrderingPriority = 2,
                    Logs = new[] { new Connecter.Components.Feedbacker.IntegrationLogInfo { FileFullPath = Path.Combine(mRoot, "max", "render.log") } } } }
            };
            string dataFile = Path.Combine(mRoot, Connecter.Components.Feedbacker.FeedbackerSettings.DataFileName.Value);
            File.WriteAllBytes(dataFile, Connecter.JSONSerializer.Instance.SerializeToBytes(handed, Formatting.Indented));

            var data = sybelio.Feedback.Program.ReadHandedOverData(new[] { "/deldatafile", "/workingdir=\"" + mRoot + "\"" });

            Assert.Equal(mRoot, data.WorkingDirectory);
            Assert.Equal(new[] { "Ann", "ann@example.com", "Hosted", "Studio" }, new[] { data.UserInfo.Name, data.UserInfo.Email, data.WorkspaceInfo.Type, data.WorkspaceInfo.Name });
            Assert.Equal(Path.Combine(mRoot, "logs"), data.LogsDirectoryFullPath);
            Assert.Equal(FeedbackType.IssueReport, data.FeedbackType);
            Assert.Equal(Path.Combine(mRoot, "max", "render.log"), Assert.Single(Assert.Single(data.Integrations).Logs).FileFullPath);
            Assert.False(File.Exists(dataFile));

            // 003 Feedbacker.OpenForBugReport hands over only the logs folder: /crashmode /logsdir="""folder"""
            var crash = sybelio.Feedback.Program.ReadHandedOverData(new[] { "/crashmode", "/logsdir=\"" + Path.Combine(mRoot, "logs") + "\"" });
            Assert.Equal(FeedbackType.Crash, crash.FeedbackType);
            Assert.Equal(Path.Combine(mRoot, "logs"), crash.LogsDirectoryFullPath);
        }

        [WindowsOnlyFact]
        public void The_program_sends_the_report_to_the_feedback_service_and_remembers_the_email()
        {
            using (var service = new FeedbackRestServer())
            {
                // the program's FeedbackServiceUrl setting
                Settings.FeedbackServiceUrl = service.FeedbackUrl;
                var max = new IntegrationInfo { DisplayName = "3ds Max", Logs = new[] { new IntegrationLogInfo { FileFullPath = Path.Combine(mRoot, "max", "render.log") } } };
                var data = new FeedbackerData { WorkingDirectory = mRoot, LogsDirectoryFullPath = Path.Combine(mRoot, "logs"), FeedbackType = FeedbackType.IssueReport, Integrations = new[] { max } };

                sybelio.Feedback.Program.SendAsync(data, "It stopped.", "ann@example.com", new IntegrationData { Integration = max, Version = "2024" }).Wait();

                var report = Assert.Single(service.Reports);
                Assert.Equal("Problem report", report.Subject);
                Assert.Contains("user email: ann@example.com", report.Message);
                Assert.Contains("Integration 3ds Max version 2024", report.Message);
                Assert.Equal(new[] { "3dsMaxLogs.zip", "connecter_log_01.tx1", "connecter_log_03.tx1" }, report.Logs.Select(l => l.FileName));
                Assert.Equal("newest", System.Text.Encoding.UTF8.GetString(report.Logs[2].Content));
                var stored = StoredSettingsProvider.TryReadSettings(mRoot);
                Assert.Equal(new[] { "ann@example.com", "3ds Max", "2024" }, new[] { stored.UserEmail, stored.IntegrationUserInput.DisplayName, stored.IntegrationUserInput.Version });
            }
        }

        /// <summary>
        /// Mono's System.Management does not implement WMI queries, which the report's OS and
        /// hardware section makes; these run on Windows only.
        /// </summary>
        private sealed class WindowsOnlyFactAttribute : FactAttribute
        {
            public WindowsOnlyFactAttribute()
            {
                if (Type.GetType("Mono.Runtime") != null)
                {
                    Skip = "WMI (System.Management) is not implemented on Mono";
                }
            }
        }

        private class RefusingFeedbackAPI : IFeedbackAPI
        {
            public Feedback Sent { get; private set; }

            public Response Send(Feedback feedback)
            {
                Sent = feedback;
                return new Response { error = 3, message = "quota exceeded" };
            }
        }
    }
}
