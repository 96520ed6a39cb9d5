/*
 * Holds one processor's WMI identity fields. They are set once through the constructor and exposed
 * with private setters.
 */
using System;

namespace sybelio.Windows {
    public class ProcessorInfo {
        public string Name { get; private set; }
        public string UniqueID { get; private set; }

        public string SerialNumber { get; private set; }
        public string ProcessorID { get; private set; }

        /// <summary>
        /// A value of -1 means no processor instance was read.
        /// </summary>
        public int ProcessorType { get; private set; }
        public string PartNumber { get; private set; }

        /// <summary>
        /// Set to DateTime.MinValue when the install date was missing or could not be parsed.
        /// </summary>
        public DateTime InstallDate { get; private set; }

        /// <summary>
        /// The argument order differs from the property order: processorID comes before
        /// serialNumber, so positional callers must follow this signature.
        /// </summary>
        public ProcessorInfo(string name, string uniqueID, string processorID, string serialNumber, int processorType, string partNumber, DateTime installDate) {
            this.Name = name;
            this.UniqueID = uniqueID;

            this.ProcessorID = processorID;
            this.SerialNumber = serialNumber;
            this.InstallDate = installDate;

            this.ProcessorType = processorType;
            this.PartNumber = partNumber;
        }
    }
}
