/*
 * Outcome of a package extraction, created only through the two factory methods because the
 * constructor is private. A successful result carries the already-existing destination paths and a
 * null exception. A failed result carries the exception and an empty path sequence, so callers can
 * enumerate AlreadyExistingsAssetPaths without a null check. HasFailed and IsSuccessful simply
 * compare Status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;

namespace Connecter.Components.Integration.UnrealEngine
{
	internal class ExtractUPackageResult
	{
		public static ExtractUPackageResult Successful(IEnumerable<FilePath> alreadyExistingsAssetPaths)
		{
			return new ExtractUPackageResult(ExtractUPackageStatus.Successful, null, alreadyExistingsAssetPaths);
		}

		public static ExtractUPackageResult Failed(Exception ex)
		{
			return new ExtractUPackageResult(ExtractUPackageStatus.Failed, ex, Enumerable.Empty<FilePath>());
		}

		public bool HasFailed
		{
			get
			{
				return this.Status == ExtractUPackageStatus.Failed;
			}
		}

		public bool IsSuccessful
		{
			get
			{
				return this.Status == ExtractUPackageStatus.Successful;
			}
		}

		public ExtractUPackageStatus Status
		{
			get;
			private set;
		}

		public IEnumerable<FilePath> AlreadyExistingsAssetPaths
		{
			get;
			private set;
		}

		public Exception Exception
		{
			get;
			private set;
		}

		private ExtractUPackageResult(ExtractUPackageStatus status, Exception ex, IEnumerable<FilePath> alreadyExistingsAssetPaths)
		{
			this.Status = status;
			this.Exception = ex;
			this.AlreadyExistingsAssetPaths = alreadyExistingsAssetPaths;
		}
	}
}
