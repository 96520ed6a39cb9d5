using System;
using Connecter.IO;

using sybelio.IO;

namespace Connecter.Components.DuplicateAssetsFinder
{
	internal class DuplicateAssetsFilterByDateCreated : IDuplicateAssetsFilter
	{
		#region Fields

		private DateTime mFromDate;
		private DateTime mToDate;
		#endregion

		#region Constructors

		/// <summary>
		/// Outside a chosen period, or with a missing bound, the range falls back to MinValue
		/// through today, so it still drops files created after today.
		/// </summary>
		public DuplicateAssetsFilterByDateCreated(DuplicateAssetsFinderSettings settings)
		{
			mFromDate = settings.IsCreatedInPeriod && settings.CreatedFromDate.HasValue ? settings.CreatedFromDate.Value : DateTime.MinValue;
			mToDate = settings.IsCreatedInPeriod && settings.CreatedToDate.HasValue ? settings.CreatedToDate.Value : DateTime.Today;
		}
		#endregion

		#region Methods

		public bool IsSatisfiedBy(IFileInfo fileInfo)
		{
			DateTime creationTime;
			// The result of the try call is ignored; on failure creationTime keeps whatever value the call
			// leaves in it, and that value is still compared to the range.
			fileInfo.TryGetCreationTime(out creationTime);

			// The upper bound is compared without .Date, so a to-date carrying a time of day drops
			// files created on that day. For example, with a to-date of 10:00 on the 5th, a file
			// from the 5th compares as midnight, passes, while the bound stays 10:00.
			return creationTime.Date >= mFromDate.Date && creationTime.Date <= mToDate;
		}
		#endregion
	}
}
