/*
 * Exposes the Windows shell StrCmpLogicalW function, which compares digit runs numerically, so
 * file2 sorts before file10.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace Connecter
{
    [SuppressUnmanagedCodeSecurity]
    public static class NaturalSortOrder
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int StrCmpLogicalW(string psz1, string psz2);
    }
}
