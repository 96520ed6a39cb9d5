/*
 * Success is zero; the other values say why no native preview was read.
 */
namespace Connecter.Model
{
    public enum ReadNativePreviewStatus
    {
        Success = 0,
        Missing = 1,
        NotAvailable = 2,
        FileContentNotAvailableOnDisk = 3
    }
}
