namespace System.ComponentModel
{
    public static class Win32ExceptionErrorCodes
    {
        /// <summary>
        /// The operation was canceled by the user.
        /// </summary>
        public const int CanceledByUser = 1223;
    }
}
