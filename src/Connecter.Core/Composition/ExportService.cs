using System;
using System.ComponentModel.Composition;

namespace Connecter.Composition
{
    /// <summary>
    /// Exports a service under its contract type, with the environment it is for as the
    /// "ServiceType" metadata; the container leaves out services meant for the other environment.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ExportService : ExportAttribute
    {
        public ServiceType ServiceType { get; private set; }

        public ExportService(ServiceType serviceType, Type contractType)
            : base(contractType)
        {
            ServiceType = serviceType;
        }
    }
}
