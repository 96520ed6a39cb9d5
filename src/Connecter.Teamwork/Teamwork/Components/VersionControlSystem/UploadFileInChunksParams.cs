/*
 * Bundles the settings for a chunked upload: target URL, chunk size, parallelism, the in-memory
 * content, and extra headers or parameters. Four of the six constructors chain into one of the two
 * full ones. Any overload without a parallelUploadsCount fills it with
 * DefaultParallelUploadsCount.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using sybelio.api.Rest.Utility;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	/// <summary>
	/// Contains all the parameters necessary for the <see cref="IRequestService.UploadFileInChunks"/> method.
	/// </summary>
	internal class UploadFileInChunksParams
	{
		/// <summary>
		/// Used by every overload that omits parallelUploadsCount, so those objects ask for a
		/// single parallel upload.
		/// </summary>
		public const int DefaultParallelUploadsCount = 1;

		public string UploadUrl { get; private set; }

		/// <summary>
		/// With ChunkedUploadUtils.CalculateChunksCount the count rounds up: 2,500 bytes of content
		/// with ChunkSize 1,000 gives 3 chunks, the last holding 500 bytes.
		/// </summary>
		public int ChunkSize { get; private set; }

		public int ParallelUploadsCount { get; private set; }

		public MemoryStream ContentStream { get; private set; }

		public IEnumerable<WebRequestHeader> AdditionalWebRequestHeaders { get; private set; }

		public IEnumerable<Parameter> AdditionalParameters { get; private set; }

		public UploadFileInChunksParams(string uploadUrl, int chunkSize, MemoryStream contentStream, params WebRequestHeader[] additionalWebRequestHeaders)
			: this(uploadUrl, chunkSize, DefaultParallelUploadsCount, contentStream, additionalWebRequestHeaders)
		{ }

		/// <summary>
		/// Passes an empty header sequence rather than null, so AdditionalWebRequestHeaders is
		/// non-null when only parameters are supplied.
		/// </summary>
		public UploadFileInChunksParams(string uploadUrl, int chunkSize, MemoryStream contentStream, IEnumerable<Parameter> additionalParameters)
			: this(uploadUrl, chunkSize, DefaultParallelUploadsCount, contentStream, Enumerable.Empty<WebRequestHeader>(), additionalParameters)
		{ }

		/// <summary>
		/// The cast selects the IEnumerable overload; without it, overload resolution would pick
		/// this same constructor again.
		/// </summary>
		public UploadFileInChunksParams(string uploadUrl, int chunkSize, int parallelUploadsCount, MemoryStream contentStream, params WebRequestHeader[] additionalWebRequestHeaders)
			: this(uploadUrl, chunkSize, parallelUploadsCount, contentStream, (IEnumerable<WebRequestHeader>)additionalWebRequestHeaders)
		{ }

		public UploadFileInChunksParams(string uploadUrl, int chunkSize, MemoryStream contentStream, IEnumerable<WebRequestHeader> additionalWebRequestHeaders)
			: this(uploadUrl, chunkSize, DefaultParallelUploadsCount, contentStream, additionalWebRequestHeaders)
		{ }

		/// <summary>
		/// AdditionalParameters is never assigned here, so it stays null for objects built through
		/// this constructor or the header-only overloads that chain into it.
		/// </summary>
		public UploadFileInChunksParams(string uploadUrl, int chunkSize, int parallelUploadsCount, MemoryStream contentStream, IEnumerable<WebRequestHeader> additionalWebRequestHeaders)
		{
			UploadUrl = uploadUrl;
			ChunkSize = chunkSize;
			ContentStream = contentStream;
			ParallelUploadsCount = parallelUploadsCount;
			AdditionalWebRequestHeaders = additionalWebRequestHeaders;
		}

		public UploadFileInChunksParams(string uploadUrl, int chunkSize, int parallelUploadsCount, MemoryStream contentStream, IEnumerable<WebRequestHeader> additionalWebRequestHeaders, IEnumerable<Parameter> additionalParameters)
		{
			UploadUrl = uploadUrl;
			ChunkSize = chunkSize;
			ContentStream = contentStream;
			ParallelUploadsCount = parallelUploadsCount;
			AdditionalWebRequestHeaders = additionalWebRequestHeaders;
			AdditionalParameters = additionalParameters;
		}

	}
}
