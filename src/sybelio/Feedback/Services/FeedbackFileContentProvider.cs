/*
 * Returns a file's full contents as Base64 text; every 3 bytes become 4 characters.
 */
using System;
using System.IO;

namespace sybelio.Feedback.Services
{
	internal static class FeedbackFileContentProvider
	{
		public static string GetFileContent(string filePath)
		{
			Byte[] bytes = File.ReadAllBytes(filePath);
			return Convert.ToBase64String(bytes);
		}
	}
}
