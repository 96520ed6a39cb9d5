/*
 * Result of generating per-type Revit family previews, extending RevitActionResult with a Previews
 * sequence. Because the constructor is private, the static instances and the Failed and Successful
 * factories are the only way to build one. Every non-successful result carries an empty Previews
 * sequence and a RevitActionError.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
namespace Connecter.Model
{
	public class GenerateRevitFamilyTypesPreviewsResult : RevitActionResult
	{
		/// <summary>
		/// These hide the base class fields of the same name, so this type's ServiceNotAvailable is
		/// a separate shared instance whose Previews sequence is empty.
		/// </summary>
		public static readonly GenerateRevitFamilyTypesPreviewsResult ServiceNotAvailable = new GenerateRevitFamilyTypesPreviewsResult(Enumerable.Empty<FamilyPreviewData>(), new RevitActionError("To setup Revit dedicated instance go to Integrations > Dedicated Revit"), RevitFileActionStatus.ServiceNotAvailable);
		public static readonly GenerateRevitFamilyTypesPreviewsResult FileContentNotAvailableOnDisk = new GenerateRevitFamilyTypesPreviewsResult(Enumerable.Empty<FamilyPreviewData>(), new RevitActionError("The content of the asset is not available on disk"), RevitFileActionStatus.FileContentNotAvailableOnDisk);

		public static GenerateRevitFamilyTypesPreviewsResult Failed(string errorMessage) { return Failed(new RevitActionError(errorMessage)); }

		public static GenerateRevitFamilyTypesPreviewsResult Failed(RevitActionError error) { return new GenerateRevitFamilyTypesPreviewsResult(Enumerable.Empty<FamilyPreviewData>(), error, RevitFileActionStatus.Failed); }

		public static GenerateRevitFamilyTypesPreviewsResult Successful(IEnumerable<FamilyPreviewData> previews)
		{
			// Error is null on success, and IsSuccessful becomes true through the Successful
			// status.
			return new GenerateRevitFamilyTypesPreviewsResult(previews, null, RevitFileActionStatus.Successful);
		}

		public IEnumerable<FamilyPreviewData> Previews { get; private set; }

		private GenerateRevitFamilyTypesPreviewsResult(IEnumerable<FamilyPreviewData> previews, RevitActionError error, RevitFileActionStatus actionStatus)
			:base(error, actionStatus)
		{
			Previews = previews;
		}
	}
}
