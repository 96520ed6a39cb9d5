/*
 * Result types for Revit operations, built through static factories or shared static instances.
 * The three RevitActionResult subclasses have private constructors and pass error and status to
 * the base class; a success carries a payload and a null error, while a failure carries an error
 * and an empty payload (null, or an empty sequence for family types). The shared
 * ServiceNotAvailable and FileContentNotAvailableOnDisk instances are single objects reused by
 * every caller, and all properties have private setters. GetRevitVersionResult and
 * LoadFamilyInProjectResult do not derive from RevitActionResult and track their own status.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;

namespace Connecter.Model
{
    public class GetFamilyDetailsResult : RevitActionResult
    {
        /// <summary>
        /// Null for every outcome except Successful.
        /// </summary>
        public RevitFamilyDetails FamilyDetails { get; private set; }

        /// <summary>
        /// One instance shared by every caller; reference comparison against it works because no
        /// factory creates another object with this status.
        /// </summary>
        public static readonly GetFamilyDetailsResult ServiceNotAvailable =
            new GetFamilyDetailsResult(
                null,
                new RevitActionError("To setup Revit dedicated instance go to Integrations > Dedicated Revit"),
                RevitFileActionStatus.ServiceNotAvailable);

        public static readonly GetFamilyDetailsResult FileContentNotAvailableOnDisk =
            new GetFamilyDetailsResult(
                null,
                new RevitActionError("The content of the asset is not available on disk"),
                RevitFileActionStatus.FileContentNotAvailableOnDisk);

        /// <summary>
        /// Wraps the message in a RevitActionError and uses the error overload, so both paths give
        /// status Failed and null details.
        /// </summary>
        public static GetFamilyDetailsResult Failed(string errorMessage) 
            => Failed(new RevitActionError(errorMessage));

        public static GetFamilyDetailsResult Failed(RevitActionError error) 
            => new GetFamilyDetailsResult(null, error, RevitFileActionStatus.Failed);

        public static GetFamilyDetailsResult Successful(RevitFamilyDetails familyDetails) 
            => new GetFamilyDetailsResult(familyDetails, null, RevitFileActionStatus.Successful);

        /// <summary>
        /// Private so that results come only from the factories, which keep payload, error and
        /// status consistent.
        /// </summary>
        private GetFamilyDetailsResult(
            RevitFamilyDetails familyDetails,
            RevitActionError error,
            RevitFileActionStatus actionStatus) 
            :base(error, actionStatus)
        {
            FamilyDetails = familyDetails;
        }        
    }

    public class GenerateRevitPreviewResult : RevitActionResult
    {
        /// <summary>
        /// Null for ServiceNotAvailable and Failed.
        /// </summary>
        public BitmapSource Bitmap { get; private set; }

        public static readonly GenerateRevitPreviewResult ServiceNotAvailable =
            new GenerateRevitPreviewResult(
                null,
                new RevitActionError("To setup Revit dedicated instance go to Integrations > Dedicated Revit"),
                RevitFileActionStatus.ServiceNotAvailable);

        public static GenerateRevitPreviewResult Failed(string errorMessage)
            => Failed(new RevitActionError(errorMessage));

        public static GenerateRevitPreviewResult Failed(RevitActionError error)
            => new GenerateRevitPreviewResult(null, error, RevitFileActionStatus.Failed);

        public static GenerateRevitPreviewResult Successful(BitmapSource thumbnail)
            => new GenerateRevitPreviewResult(thumbnail, null, RevitFileActionStatus.Successful);

        private GenerateRevitPreviewResult(
            BitmapSource bitmap,
            RevitActionError error,
            RevitFileActionStatus actionStatus)
            : base(error, actionStatus)
        {
            Bitmap = bitmap;
        }
    }

    public class GetRevitFamilyTypesResult : RevitActionResult
    {       
        /// <summary>
        /// The failure results hold `Enumerable.Empty`, so callers can enumerate them without a
        /// null check; Successful stores whatever sequence it is given.
        /// </summary>
        public IEnumerable<RevitFamilyData> Families { get; private set; }

        public static readonly GetRevitFamilyTypesResult ServiceNotAvailable =
            new GetRevitFamilyTypesResult(
                Enumerable.Empty<RevitFamilyData>(),
                new RevitActionError("To setup Revit dedicated instance go to Integrations > Dedicated Revit"),
                RevitFileActionStatus.ServiceNotAvailable);

        public static readonly GetRevitFamilyTypesResult FileContentNotAvailableOnDisk =
            new GetRevitFamilyTypesResult(
                Enumerable.Empty<RevitFamilyData>(),
                new RevitActionError("The content of the asset is not available on disk"),
                RevitFileActionStatus.FileContentNotAvailableOnDisk);

        public static GetRevitFamilyTypesResult Failed(string errorMessage) 
            => Failed(new RevitActionError(errorMessage));

        public static GetRevitFamilyTypesResult Failed(RevitActionError error) 
            => new GetRevitFamilyTypesResult(Enumerable.Empty<RevitFamilyData>(), error, RevitFileActionStatus.Failed);

        public static GetRevitFamilyTypesResult Successful(IEnumerable<RevitFamilyData> families) 
            => new GetRevitFamilyTypesResult(families, null, RevitFileActionStatus.Successful);

        private GetRevitFamilyTypesResult(
            IEnumerable<RevitFamilyData> families, 
            RevitActionError error, 
            RevitFileActionStatus actionStatus)
            : base(error, actionStatus)
        {
            Families = families;
        }
    }

    public class GetRevitVersionResult
    {
        public string Version { get; private set; }
        public GetRevitVersionStatus Status { get; private set; }

        /// <summary>
        /// Checks only the string, not Status: WithVersion("") has status Successful yet HasVersion
        /// is false, and both shared instances report false.
        /// </summary>
        public bool HasVersion => !string.IsNullOrEmpty(Version);

        public static readonly GetRevitVersionResult WithoutVersion = 
            new GetRevitVersionResult(GetRevitVersionStatus.VersionNotAvailable, string.Empty);

        public static readonly GetRevitVersionResult FileContentNotAvailableOnDisk =
            new GetRevitVersionResult(GetRevitVersionStatus.FileContentNotAvailableOnDisk, string.Empty);

        public static GetRevitVersionResult WithVersion(string version)
            => new GetRevitVersionResult(GetRevitVersionStatus.Successful, version);

        /// <summary>
        /// Parameter order is status first, then version.
        /// </summary>
        private GetRevitVersionResult(GetRevitVersionStatus status, string version)
        {
            Status = status;
            Version = version;
        }
    }

    public class LoadFamilyInProjectResult
    {
        /// <summary>
        /// Only Successful counts, so a SessionNotAvailable result also reports HasFailed as true.
        /// </summary>
        public bool IsSuccessful => Status == LoadFamilyInProjectStatus.Successful;

        public bool HasFailed => !IsSuccessful;

        /// <summary>
        /// Set only by the Faied factories; null for Successful, for SessionNotAvailable and for
        /// any direct constructor call.
        /// </summary>
        public RevitActionError Error { get; private set; }

        public LoadFamilyInProjectStatus Status { get; private set; }

        /// <summary>
        /// Public, unlike the other results, so any status can be built directly with no error
        /// attached.
        /// </summary>
        public LoadFamilyInProjectResult(LoadFamilyInProjectStatus status)
        {
            Status = status;
        }

        public static LoadFamilyInProjectResult Successful()
        {
            return new LoadFamilyInProjectResult(LoadFamilyInProjectStatus.Successful);
        }

        public static LoadFamilyInProjectResult SessionNotAvailable()
        {
            return new LoadFamilyInProjectResult(LoadFamilyInProjectStatus.SessionNotAvailable);
        }

        /// <summary>
        /// Builds the error from the message and attaches it through an object initializer, which
        /// the private setter allows inside the class.
        /// </summary>
        public static LoadFamilyInProjectResult Faied(string errorMessage)
        {
            return new LoadFamilyInProjectResult(LoadFamilyInProjectStatus.failed)
            {
                Error = new RevitActionError(errorMessage)
            };
        }

        /// <summary>
        /// Attaches the given error object as is, with status failed.
        /// </summary>
        public static LoadFamilyInProjectResult Faied(RevitActionError error)
        {
            return new LoadFamilyInProjectResult(LoadFamilyInProjectStatus.failed)
            {
                Error = error
            };
        }
    }
}
