/*
 * Accepts a file when its last-write date falls inside the settings' modified period. If the
 * period is off or a bound is unset, the range falls back to DateTime.MinValue through today. The
 * bounds are read once, in the constructor.
 */
using System;
using Connecter.IO;

using sybelio.IO;

namespace Connecter.Components.DuplicateAssetsFinder
{
	internal class DuplicateAssetsFilterByDateModified : IDuplicateAssetsFilter
	{
		#region Fields

		private DateTime mFromDate;
		private DateTime mToDate;
		#endregion

		#region Constructors

		public DuplicateAssetsFilterByDateModified(DuplicateAssetsFinderSettings settings)
		{
			mFromDate = settings.IsModifiedInPeriod && settings.ModifiedFromDate.HasValue ? settings.ModifiedFromDate.Value : DateTime.MinValue;
			mToDate = settings.IsModifiedInPeriod && settings.ModifiedToDate.HasValue ? settings.ModifiedToDate.Value : DateTime.Today;
		}
		#endregion

		#region Methods

		public bool IsSatisfiedBy(IFileInfo fileInfo)
		{
			DateTime lastWriteTime;
			// The bool result of the try call is ignored, so lastWriteTime is still compared when
			// the call fails.
			fileInfo.TryGetLastWriteTime(out lastWriteTime);

			return lastWriteTime.Date >= mFromDate.Date && lastWriteTime.Date <= mToDate;
		}
		#endregion
	}
}
