/*
 * Makes PNG preview images for .ies files by running a bundled viewer executable as a hidden
 * external process. Initialize must run first: it creates a plugin data folder and keeps a viewer
 * found there only if its path matches the expected versioned name. Otherwise it deletes that file
 * and writes the embedded resource bytes to disk. GeneratePreviews then runs the viewer twice with
 * different option sets, retries each run up to five times, and returns only the paths of images
 * that were actually produced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using sybelio.IO;
using Sybelio.FileFormats.Core;
using Sybelio.FileFormats.Ies.Properties;

namespace Sybelio.FileFormats.Ies
{
	[Export(typeof(IAutoPreviewsGenerator))]
	public class IesAutoPreviewsGenerator : IAutoPreviewsGenerator
	{
		private const string DefaultPreviewSize = "800";
		private const string DefaultImageFormat = ".png";
		private const string CurrentVersion = "350";
		private const int MaxRetriesCount = 5;

		private FileSystem mFileSystem;

		public string IesViewerFullPath
		{
			get;
			set;
		}

		public IEnumerable<string> SupportedExtensions { get { return new[] { ".ies" }; } }

		public void Initialize(IApplicationContext context)
		{
			mFileSystem = new FileSystem();

			var temporaryDirectory = context.TemporaryDataDirectory;

			string destinationDir = Path.Combine(context.PluginsDataDirectory, "IesViewer");
			IesViewerFullPath = Path.Combine(destinationDir, $"IESviewer{CurrentVersion}.exe");

			if (!mFileSystem.DirectoryExists(destinationDir))
			{
				mFileSystem.CreateDirectory(destinationDir);
			}

			// Only the first top-level .exe whose name contains "IESviewer" (case-insensitive) is
			// checked; a mismatching one is deleted so the current version gets extracted.
			var iesViewerFileName = mFileSystem.EnumerateFiles(destinationDir, "*.exe", SearchOption.TopDirectoryOnly)
				.FirstOrDefault(p => Path.GetFileName(p).IndexOf("IESviewer", StringComparison.OrdinalIgnoreCase) > -1);

			bool shouldExtract = true;

			if (!string.IsNullOrEmpty(iesViewerFileName))
			{
				if (DirectoryUtils.EqualPaths(iesViewerFileName, IesViewerFullPath, false))
				{
					shouldExtract = false;
				}
				else
				{
					mFileSystem.DeleteFile(iesViewerFileName, false);
					shouldExtract = true;
				}
			}

			if (shouldExtract)
			{
				var extracted = TryExtractIesViewerFile(IesViewerFullPath);

				if (!extracted)
				{
					// Raised when extraction returns false, for example when the target file
					// already exists.
					throw new Exception("IESviewer.exe does not exist and error has occured while trying to extract it");
				}
			}
		}

		public IEnumerable<string> GeneratePreviews(string sourceFileFullPath, string destinationDirectory)
		{
			var files = new List<string>
			{
				// Rendering Option : - r  Render only, - d  Save the result in a destination file.
				TryGeneratePreviewCore(sourceFileFullPath, destinationDirectory, " -r -d ", DefaultPreviewSize),

				// On essaye avec l'option sans rendu
				TryGeneratePreviewCore(sourceFileFullPath, destinationDirectory, " -d ", DefaultPreviewSize),
			};

			// Failed runs yield "", so filtering leaves zero, one or two paths.
			return files.Where(p => !string.IsNullOrEmpty(p)).ToArray();
		}

		private string TryGeneratePreviewCore(string sourceFile, string destinationDir, string renderOptions, string dimension)
		{
			bool isLaunchSuccessfull = false;
			string filePath = null;

			// It sometimes fails for no apparent reason, so let's make it retry automatically
			for (int i = 0; i < MaxRetriesCount; i++)
			{
				// Each attempt gets a new GUID file name, so the existence check below only sees
				// output from this attempt.
				string iesVideFilePath = Path.Combine(destinationDir, System.Guid.NewGuid() + DefaultImageFormat);
				filePath = iesVideFilePath;

				Process p = new Process();
				ProcessStartInfo psi = new ProcessStartInfo
				{
					WindowStyle = ProcessWindowStyle.Hidden,
					FileName = IesViewerFullPath,
					Arguments = "-e  \"" + sourceFile + "\" \"" + iesVideFilePath + "\"" + renderOptions + dimension
				};

				p.StartInfo = psi;
				p.Start();

				// The wait is 240000 ms, four minutes. A timeout or a missing output file counts
				// as a failed attempt and leads to a 100 ms pause before the next try.
				if (p.WaitForExit(240000))
				{
					if (mFileSystem.FileExists(iesVideFilePath))
					{
						isLaunchSuccessfull = true;
						break;
					}
				}

				//Pause before next launch...
				Thread.Sleep(TimeSpan.FromMilliseconds(100));
			}

			if (!isLaunchSuccessfull)
			{
				// Returned after all five attempts fail.
				return "";
			}

			return filePath;
		}

		private bool TryExtractIesViewerFile(string filePath)
		{
			byte[] bytesData = Resources.IESviewer350;

			try
			{
				// FileMode.CreateNew throws IOException if the file exists, which is caught and
				// reported as false.
				using (var fs = new FileStream(filePath, FileMode.CreateNew))
				{
					fs.Write(bytesData, 0, bytesData.Length);
				}
			}
			catch (IOException)
			{
				return false;
			}

			return true;
		}
	}
}
