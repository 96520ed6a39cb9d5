/*
 * Starts the feedback executable found beside the entry assembly and passes it the data directory.
 * The outcome is wrapped in OpenFeedbackerAppResult, so a missing executable or a start exception
 * yields a failed result instead of throwing.
 */
using sybelio.Diagnostics;
using Connecter.IO;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Connecter.Components.Feedbacker
{
	internal static class FeedbackerApplication
	{
		public static OpenFeedbackerAppResult Open(DirectoryPath workingDirectory)
		{
			OpenFeedbackerAppResult result = null;

			string appFullPath = GetFeedbackerAppFullPath();

			if(!File.Exists(appFullPath))
			{
				result = OpenFeedbackerAppResult.Failed(new FileNotFoundException("Cannot find feedbacker exe"));
			}
			else
			{ 
				try
				{
					// EnableRaisingEvents is needed for the Exited event that Feedbacker
					// subscribes to.
					var app = new System.Diagnostics.Process()
					{
						StartInfo = new ProcessStartInfo(appFullPath, GetArgs(workingDirectory)),
						EnableRaisingEvents = true
					};

					app.Start();
					result = OpenFeedbackerAppResult.Successful(app);
				}
				catch (Exception e)
				{
					result = OpenFeedbackerAppResult.Failed(e);
				}
			}

			return result;
		}

		private static string GetFeedbackerAppFullPath()
		{
			string currAppFullPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			return Path.Combine(currAppFullPath, FeedbackerSettings.FeedbackerApplicationName);
		}

		private static string GetArgs(DirectoryPath workingDirectory)
		{
			// For a directory C:\Data this produces: /deldatafile /workingdir="""C:\Data""".
			return string.Format("/deldatafile /workingdir=\"\"\"{0}\"\"\"", workingDirectory);
		}
	}
}
