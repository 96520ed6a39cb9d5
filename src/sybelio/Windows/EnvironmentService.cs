/*
 * Gathers identifying and hardware details of the local Windows machine from the registry, the
 * WinNT directory provider, WMI queries and the Visual Basic ComputerInfo class. Each public
 * static method runs on its own, shares no state with the others, and wraps its raw values in a
 * small info object such as GPUInfo, ProcessorInfo or OSInfo. The WMI readers loop over every
 * returned instance and overwrite their locals each time. On a machine with several video
 * controllers or processors, the last instance enumerated is the one returned.
 */
using Microsoft.VisualBasic.Devices;
using System;
using System.DirectoryServices;
using System.Linq;
using System.Management;
using System.Security.Principal;

namespace sybelio.Windows {
    public static class EnvironmentService {
        #region "Registry Keys"
        private const string CryptographiRegKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography";
        #endregion

        #region Registry
        /// <summary>
        /// Reads MachineGuid under the Cryptography key. The "default" fallback for a missing value
        /// fails the parse, and a null from a missing key fails the empty check, so both yield
        /// Guid.Empty.
        /// </summary>
        public static Guid GetOSInstallationGuid() {
            string installGUIString = (string)Microsoft.Win32.Registry.GetValue(CryptographiRegKeyPath, "MachineGuid", "default");
            Guid guid;
            if (!String.IsNullOrEmpty(installGUIString) && Guid.TryParse(installGUIString, out guid)) {
                return guid;
            } else {
                return Guid.Empty;
            }
        }
        #endregion

        #region Computer Name, SID
        /// <summary>
        /// Binds to the local computer through the WinNT provider, takes its first child account
        /// and reads that account's binary objectSID. It returns only the domain part, which is the
        /// SID without its final relative ID. First() throws when the computer entry has no
        /// children.
        /// </summary>
        public static SecurityIdentifier GetComputerSID() {
            return new SecurityIdentifier((byte[])new DirectoryEntry(string.Format("WinNT://{0},Computer",
                                          Environment.MachineName)).
                                          Children.Cast<DirectoryEntry>().
                                          First().InvokeGet("objectSID"), 0).AccountDomainSid;
        }
        #endregion

        #region GPU
        public static GPUInfo GetGPUInfo() {
            string Name = null;
            string RAM = null;

            using (var searcher = new ManagementObjectSearcher("select * from Win32_VideoController")) {
                // Convert.ToString turns a null property into an empty string. A missing
                // AdapterRAM therefore fails the parse below and becomes 0 bytes, and Name stays
                // null only when no controller is returned.
                foreach (ManagementObject obj in searcher.Get()) {
                    Name = Convert.ToString(obj["Name"]);
                    RAM = Convert.ToString(obj["AdapterRAM"]);
                }
            }

            long ram;
            if (!long.TryParse(RAM, out ram)) {
                ram = 0;
            }

            return new GPUInfo(Name, ram);
        }
        #endregion

        #region CPU
        public static ProcessorInfo GetProcessorInfo() {
            string Name = null;
            string UniqueID = null;

            string ProcessorID = null;
            string SerialNumber = null;
            string InstallDate = null;

            // Starts at -1 so that a result with no Win32_Processor instance can be told apart. A
            // null ProcessorType property goes through Convert.ToInt32 and gives 0 instead.
            int ProcessorType = -1;
            string PartNumber = null;

            using (var searcher = new ManagementObjectSearcher("select * from Win32_Processor")) {
                foreach (ManagementObject obj in searcher.Get()) {
                    Name = Convert.ToString(obj["Name"]);
                    UniqueID = Convert.ToString(obj["UniqueId"]);

                    ProcessorID = Convert.ToString(obj["ProcessorId"]);
                    SerialNumber = Convert.ToString(obj["SerialNumber"]);
                    InstallDate = Convert.ToString(obj["InstallDate"]);

                    ProcessorType = Convert.ToInt32(obj["ProcessorType"]);
                    PartNumber = Convert.ToString(obj["PartNumber"]);
                }
            }

            DateTime installDate;
            // A missing or unparseable InstallDate becomes DateTime.MinValue rather than raising
            // an exception.
            if (!DateTime.TryParse(InstallDate, out installDate)) {
                installDate = DateTime.MinValue;
            }

            return new ProcessorInfo(Name, UniqueID, ProcessorID, SerialNumber, ProcessorType, PartNumber, installDate);
        }
        #endregion

        #region Device Identifying
        public static ComputerSystemProductInfo GetComputerSystemProductInfo() {
            try {
                // The result object is built inside the using block, so the searcher is disposed
                // only after the return value exists. Both catch clauses rethrow, so query
                // failures reach the caller unchanged.
                using (var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_ComputerSystemProduct")) {
                    string UUID = null;
                    string Caption = null;
                    string Description = null;
                    string IdentifyingNumber = null;
                    string Name = null;
                    string SKUNumber = null;
                    string Vendor = null;
                    string Version = null;

                    foreach (ManagementObject obj in searcher.Get()) {
                        UUID = Convert.ToString(obj["UUID"]);
                        Caption = Convert.ToString(obj["Caption"]);
                        Description = Convert.ToString(obj["Description"]);
                        IdentifyingNumber = Convert.ToString(obj["IdentifyingNumber"]);
                        Name = Convert.ToString(obj["Name"]);
                        SKUNumber = Convert.ToString(obj["SKUNumber"]);
                        Vendor = Convert.ToString(obj["Vendor"]);
                        Version = Convert.ToString(obj["Version"]);
                    }

                    return new ComputerSystemProductInfo(UUID, Caption, Description, IdentifyingNumber, Name, SKUNumber, Vendor, Version);
                }
            } catch (ManagementException) {
                throw;
            } catch (Exception) {
                throw;
            }
        }
        #endregion

        #region OS
        public static OSInfo GetOSInfo() {
            string Name = null;
            string Architecture = null;

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem")) {
                var results = searcher.Get();
                if (results != null) {
                    foreach (ManagementObject osinfo in results) {
                        Name = osinfo["Caption"].ToString();
                        // Rewrites old NT build strings to release names. For example, "Microsoft
                        // Windows NT 5.1.2600" becomes "Microsoft Windows XP".
                        Name = Name.Replace("NT 5.1.2600", "XP");
                        Name = Name.Replace("NT 5.2.3790", "Server 2003");

                        Architecture = osinfo["OSArchitecture"].ToString();
                    }
                }

                // Name and Architecture stay null when the query returns no instance.
                return new OSInfo(Name, Architecture);
            }
        }
        #endregion

        #region RAM
        public static RAMInfo GetRAMInfo() {
            var ci = new ComputerInfo();
            // Gives installed physical memory in bytes as a ulong, passed on unconverted. RAMInfo
            // does the GB rounding.
            var ram = ci.TotalPhysicalMemory;

            return new RAMInfo(ram);
        }
        #endregion
    }
}
