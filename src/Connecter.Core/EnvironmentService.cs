/*
 * Collects machine identity and hardware details on Windows. The OS installation GUID comes from
 * the registry, the computer SID from the WinNT directory provider, and GPU, processor and system
 * product data from WMI queries. Each result is copied into one of the small holder classes
 * defined below, whose setters are private. The single-result WMI readers overwrite their values
 * for every returned row, so they keep the last row, while GetGPUInfoList builds one entry per row
 * that has parseable adapter memory. Nothing is cached, so every call queries again.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Management;
using System.Security.Principal;

namespace Connecter
{
    public static class EnvironmentService
    {
        /// <summary>
        /// Registry key whose MachineGuid value identifies this OS installation.
        /// </summary>
        private const string CryptographiRegKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography";

        public static Guid GetOSInstallationGuid()
        {
            // Registry.GetValue returns the "default" text when the value is missing and null when
            // the key is missing; neither parses as a Guid, so both cases end in Guid.Empty.
            string guid_str = (string)Registry.GetValue(CryptographiRegKeyPath, "MachineGuid", "default");
            if (StringUtil.IsNotNullOrEmpty(guid_str))
            {
                if (Guid.TryParse(guid_str, out var result))
                {
                    return result;
                }
            }

            return Guid.Empty;
        }

        public static SecurityIdentifier GetComputerSID()
        {
            // Binds the WinNT provider to the local computer object.
            var machineEntry = new DirectoryEntry($"WinNT://{Environment.MachineName},Computer");
            // First throws InvalidOperationException when the computer object has no children.
            var firstChild = machineEntry.Children.Cast<DirectoryEntry>().First();
            var ste_object = firstChild.InvokeGet("objectSID");
            var sid = new SecurityIdentifier((byte[])ste_object, 0);
            // AccountDomainSid drops the final relative ID of the child's SID, e.g.
            // S-1-5-21-1-2-3-500 gives S-1-5-21-1-2-3; it is null when the SID has no account
            // domain.
            return sid.AccountDomainSid;
        }

        public static IEnumerable<GPUInfo> GetGPUInfoList()
        {
            var videoControllerSearcher = @"select * from Win32_VideoController";
            List<GPUInfo> gpuInfoList = new List<GPUInfo>();

            // The using block disposes the searcher once all rows have been read.
            using (var moSearcher = new ManagementObjectSearcher(videoControllerSearcher))
            {
                foreach (ManagementObject moItem in moSearcher.Get())
                {
                    string name = Convert.ToString(moItem["Name"]);
                    // AdapterRAM is read as text and parsed; a missing or unparsable value skips
                    // that adapter. The list can therefore be shorter than the number of
                    // controllers, or empty.
                    string adapterRamString = Convert.ToString(moItem["AdapterRAM"]);
                    long adapterRam = 0L;
                    if (long.TryParse(adapterRamString, out adapterRam))
                    {
                        var gpuInfo = new GPUInfo(name, adapterRam);
                        gpuInfoList.Add(gpuInfo);
                    }
                }
            }
            return gpuInfoList;
        }


        public static ProcessorInfo GetProcessorInfo()
        {
            var processorSearcher = @"select * from Win32_Processor";

            // These defaults survive when WMI returns no processor row: null text and a processor
            // type of -1.
            string name = null;
            string uniqueID = null;
            string processorID = null;
            string serialNumber = null;
            int processorType = -1;
            string partNumber = null;
            string installDateString = null;

            using (var moSearcher = new ManagementObjectSearcher(processorSearcher))
            {
                // Each row overwrites every variable, so on a machine with several processor rows
                // only the last row's values are returned.
                foreach (ManagementObject moItem in moSearcher.Get())
                {
                    name = Convert.ToString(moItem["Name"]);
                    uniqueID = Convert.ToString(moItem["UniqueId"]);
                    processorID = Convert.ToString(moItem["ProcessorId"]);
                    serialNumber = Convert.ToString(moItem["SerialNumber"]);
                    installDateString = Convert.ToString(moItem["InstallDate"]);
                    // Convert.ToInt32 turns a missing (null) property into 0, so -1 appears only
                    // when there are no rows at all.
                    processorType = Convert.ToInt32(moItem["ProcessorType"]);
                    partNumber = Convert.ToString(moItem["PartNumber"]);
                }
            }

            DateTime installDate;
            // Any InstallDate text that DateTime.TryParse rejects, including a missing one,
            // becomes DateTime.MinValue.
            if (!DateTime.TryParse(installDateString, out installDate))
                installDate = DateTime.MinValue;

            var pInfo = new ProcessorInfo(name, uniqueID, processorID, serialNumber, processorType, partNumber, installDate);

            return pInfo;
        }

        public static ComputerSystemProductInfo GetComputerSystemProductInfo()
        {
            ComputerSystemProductInfo csProductInfo = null;
            try
            {
                using (var managementSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystemProduct"))
                {
                    string uuid = null;
                    string caption = null;
                    string description = null;
                    string identifyingNumber = null;
                    string name = null;
                    string skuNumber = null;
                    string vendor = null;
                    string version = null;

                    // As with the processor query, the last row wins; with no rows the result
                    // holds only nulls.
                    foreach (ManagementObject managementObject in managementSearcher.Get())
                    {
                        uuid = Convert.ToString(managementObject["UUID"]);
                        caption = Convert.ToString(managementObject["Caption"]);
                        description = Convert.ToString(managementObject["Description"]);
                        identifyingNumber = Convert.ToString(managementObject["IdentifyingNumber"]);
                        name = Convert.ToString(managementObject["Name"]);
                        skuNumber = Convert.ToString(managementObject["SKUNumber"]);
                        vendor = Convert.ToString(managementObject["Vendor"]);
                        version = Convert.ToString(managementObject["Version"]);
                    }

                    // Built whenever the query succeeds, so the method never returns null. Both
                    // catch blocks rethrow, which lets any exception reach the caller unchanged.
                    csProductInfo = new ComputerSystemProductInfo(uuid, caption, description, identifyingNumber, name, skuNumber, vendor, version);
                }
            }
            catch (ManagementException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }

            return csProductInfo;
        }
    }

    /// <summary>
    /// Name and adapter memory in bytes for one video controller, set only by the constructor.
    /// </summary>
    public class GPUInfo
    {
        public string Name { get; private set; }
        public long RAM { get; private set; }

        public GPUInfo(string name, long ram)
        {
            this.Name = name;
            this.RAM = ram;
        }

        /// <summary>
        /// Integer division truncates, e.g. 4294967296 bytes gives 4096, while 1572864 bytes (1.5
        /// MB) gives 1.
        /// </summary>
        public long GetRAMInMB()
        {
            return RAM / 1024 / 1024;
        }
    }

    /// <summary>
    /// Processor values from one WMI row; InstallDate is DateTime.MinValue when the text could not
    /// be parsed.
    /// </summary>
    public class ProcessorInfo
    {
        public string Name { get; private set; }
        public string UniqueID { get; private set; }
        public string SerialNumber { get; private set; }
        public string ProcessorID { get; private set; }
        public int ProcessorType { get; private set; }
        public string PartNumber { get; private set; }
        public DateTime InstallDate { get; private set; }

        public ProcessorInfo(string name, string uniqueID, string processorID, string serialNumber, int processorType, string partNumber, DateTime installDate)
        {
            this.Name = name;
            this.UniqueID = uniqueID;
            this.ProcessorID = processorID;
            this.SerialNumber = serialNumber;
            this.InstallDate = installDate;
            this.ProcessorType = processorType;
            this.PartNumber = partNumber;
        }
    }

    /// <summary>
    /// Text values of one system product row from WMI, any of which may be null; set only by the
    /// constructor.
    /// </summary>
    public class ComputerSystemProductInfo
    {
        public string UUID { get; private set; }
        public string Caption { get; private set; }
        public string Description { get; private set; }
        public string IdentifyingNumber { get; private set; }
        public string Name { get; private set; }
        public string SKUNumber { get; private set; }
        public string Vendor { get; private set; }
        public string Version { get; private set; }

        public ComputerSystemProductInfo(string uuid, string caption, string description, string identifyingNumber, string name, string skuNumber, string vendor, string version)
        {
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
