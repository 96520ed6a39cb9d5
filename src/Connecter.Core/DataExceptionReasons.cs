/*
 * Numeric ushort reason codes for data exceptions: general exception 0, failed write 1, failed
 * read 2.
 */
namespace Connecter
{
    public static class DataExceptionReasons
    {
        public const ushort ExceptionOccured = 0;
        public const ushort WriteFailed = 1;
        public const ushort ReadFailed = 2;
    }
}
