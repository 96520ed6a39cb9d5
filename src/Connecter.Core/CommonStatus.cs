/*
 * Two-valued operation status, plus the text shown when no status value is available.
 */
using sybelio;

namespace Connecter
{
    public enum CommonStatus
    {
        Successful,
        Failed
    }

    public static class CommonStatusMessages
    {
        public const string NotAvailable = "N / A";
    }
}
