/*
 * Holds the OS caption and architecture strings as read from WMI.
 */
namespace sybelio.Windows {
    public class OSInfo {
        public string Name { get; private set; }
        public string Architecture { get; private set; }

        public OSInfo(string name, string architecture) {
            this.Name = name;
            this.Architecture = architecture;
        }
        public string FullDescription {
            get {
                // Joins the two strings with a space, so "Microsoft Windows XP" and "32-bit" give
                // "Microsoft Windows XP 32-bit".
                return string.Format("{0} {1}", Name, Architecture);
            }
        }
    }
}
