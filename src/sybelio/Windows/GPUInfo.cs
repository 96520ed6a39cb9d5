/*
 * Holds one video adapter's name and its memory size in bytes.
 */
namespace sybelio.Windows {
    public class GPUInfo {

        public string Name { get; private set; }
        public long RAM { get; private set; }


        public GPUInfo(string name, long ram) {
            this.Name = name;
            this.RAM = ram;
        }

        /// <summary>
        /// Integer division truncates: 4293918720 bytes gives 4193280 KB, then 4095 MB.
        /// </summary>
        public long GetRAMInMB() {
            return this.RAM / 1024 / 1024;
        }
    }
}
