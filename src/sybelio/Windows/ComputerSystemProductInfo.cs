namespace sybelio.Windows {
    /// <summary>
    /// The WMI Win32_ComputerSystemProduct values that identify the machine.
    /// </summary>
    public class ComputerSystemProductInfo {

        public string UUID { get; private set; }
        public string Caption { get; private set; }
        public string Description { get; private set; }
        public string IdentifyingNumber { get; private set; }
        public string Name { get; private set; }
        public string SKUNumber { get; private set; }
        public string Vendor { get; private set; }
        public string Version { get; private set; }

        public ComputerSystemProductInfo(string uuid, string caption, string description, string identifyingNumber, string name, string skuNumber, string vendor, string version) {
            this.UUID = uuid;
            this.Caption = caption;
            this.Description = description;
            this.IdentifyingNumber = identifyingNumber;
            this.Name = name;
            this.SKUNumber = skuNumber;
            this.Vendor = vendor;
            this.Version = version;
        }
    }
}
