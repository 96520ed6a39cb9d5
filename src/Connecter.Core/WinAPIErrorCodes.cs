using System;

namespace Connecter
{
    /// <summary>
    /// Win32 error codes, compared against HResult or GetLastWin32Error results.
    /// </summary>
    public static class WinAPIErrorCodes
    {
        public const Int32 ERROR_ACCESS_DENIED = 0x5;
        public const Int32 ERROR_FILE_NOT_FOUND = 0x2;

        public const Int32 ERROR_SHARING_VIOLATION = 32;
        public const Int32 ERROR_LOCK_VIOLATION = 33;
    }
}
