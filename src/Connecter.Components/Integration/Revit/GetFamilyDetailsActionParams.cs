/*
 * Carries the file path, service mode and cancellation token that GetFamilyDetailsAction copies
 * into its fields on construction; only the constructor sets these properties.
 */
namespace Connecter.Components.Integration.Revit
{
    using System.Threading;

    using Connecter.DataAccess;
    using Connecter.IO;

    using sybelio.IO;

    using GetFamilyDetailsResult = Connecter.Model.GetFamilyDetailsResult;

    internal class GetFamilyDetailsActionParams
    {
        public FilePath FilePath { get; private set; }

        public ServiceMode ServiceMode { get; private set; }

        public CancellationToken Cancellation { get; private set; }

        public GetFamilyDetailsActionParams(FilePath filePath, ServiceMode serviceMode, CancellationToken cancellation)
        {
            this.FilePath = filePath;
            this.ServiceMode = serviceMode;
            this.Cancellation = cancellation;
        }
    }
}
