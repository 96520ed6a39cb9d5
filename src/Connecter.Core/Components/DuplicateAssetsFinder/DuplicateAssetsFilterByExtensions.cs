using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;

using sybelio.IO;

namespace Connecter.Components.DuplicateAssetsFinder
{
	internal class DuplicateAssetsFilterByExtensions : IDuplicateAssetsFilter
	{
		#region Fields

		private readonly HashSet<string> mExtensions;
		#endregion

		#region Constructors

		public DuplicateAssetsFilterByExtensions(DuplicateAssetsFinderSettings settings)
		{
			// Matching ignores case, so ".JPG" and ".jpg" count as the same extension. The set is
			// built once here, so later changes to the settings do not reach this filter.
			mExtensions = new HashSet<string>(settings.Extensions.Select(e => e.Value), StringComparer.OrdinalIgnoreCase);
		}
		#endregion

		#region Methods

		public bool IsSatisfiedBy(IFileInfo fileInfo)
		{
			var fileInfoExtension = fileInfo.Extension;
			// An empty extension set rejects every file.
			return mExtensions.Contains(fileInfoExtension);
		}
		#endregion
	}
}
