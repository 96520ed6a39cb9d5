/*
 * Holds total physical memory in bytes.
 */
using System;

namespace sybelio.Windows {
    public class RAMInfo {
        public ulong RAM { get; private set; }

        public RAMInfo(ulong ram) {
            this.RAM = ram;
        }

        public int GetRAMInGB() {
            // Divides by 1024^3 as a double, adds 0.5, and lets Convert.ToInt32 round half to
            // even. Exactly 16 GiB gives 16.5, which is returned as 16.
            return Convert.ToInt32((RAM / (Math.Pow(1024, 3))) + 0.5);
        }
    }
}
