using System;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	/// <summary>
	/// Utility methods for chunked file uploading
	/// </summary>
	internal static class ChunkedUploadUtils
	{

		/// <summary>
		/// Calculates the number of chunks.
		/// </summary>
		/// <param name="totalSize">Total size of the file, in bytes.</param>
		/// <param name="chunkSize">Size of the chunk, in bytes.</param>
		/// <returns>The number of chunks.</returns>
		public static int CalculateChunksCount(long totalSize, long chunkSize)
		{
			// Rounds up so a partial last chunk counts, e.g. 10 bytes in chunks of 4 gives 3. Zero
			// total size gives 0 chunks; a zero chunk size divides to infinity or NaN before the
			// int cast.
			return (int)Math.Ceiling(totalSize / (double)chunkSize);
		}
	}
}
