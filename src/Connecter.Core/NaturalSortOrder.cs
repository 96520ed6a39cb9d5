using System.Runtime.InteropServices;
using System.Security;

namespace Connecter
{
    /// <summary>
    /// Natural sort order compares two string values using the same method file explorer uses to order files by name.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static class NaturalSortOrder
    {
        /// <summary>
        /// The Windows shell comparer; returns negative, zero or positive like string.Compare, and
        /// orders "file2" before "file10".
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int StrCmpLogicalW(string psz1, string psz2);
    }
}
