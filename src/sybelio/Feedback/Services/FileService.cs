/*
 * Thin wrappers over System.IO file calls, with copy and delete retried when an IOException
 * occurs, such as a locked file.
 */
using System.IO;
using System.Threading;

namespace sybelio.Feedback.Services
{
	internal static class FileService
	{
		public static bool Exists(string fileFullPath)
		{
			return File.Exists(fileFullPath);
		}

		public static string ReadTextFromFile(string fileFullPath)
		{
			return File.ReadAllText(fileFullPath);
		}

		public static void WriteTextToFile(string fileFullPath, string text)
		{
			File.WriteAllText(fileFullPath, text);
		}

		public static bool CopyFile(string src, string dest)
		{
			bool result = false;
			// Three attempts with 50 ms pauses between them: after the third IOException the loop
			// ends and false is returned without a final sleep. Other exception types are not
			// caught and reach the caller.
			const ushort attemtpsCount = 3;

			ushort iteration = 0;
			do {
				try {
					File.Copy(src, dest);
					result = true;
				} catch (IOException) //when file is locked by another process
				{
					if (++iteration < attemtpsCount) {
						Thread.Sleep(50);
					}
				}
			} while (result == false && iteration < attemtpsCount);

			return result;
		}

		public static bool DeleteFile(string fullPath)
		{
			bool result = false;
			const ushort attemtpsCount = 3;

			ushort iteration = 0;
			do {
				try {
					// File.Delete does not throw for a missing file, so deleting an absent path
					// returns true.
					File.Delete(fullPath);
					result = true;
				} catch (IOException) {
					if (++iteration < attemtpsCount) {
						Thread.Sleep(50);
					}
				}
			} while (result == false && iteration < attemtpsCount);

			return result;
		}
	}
}
