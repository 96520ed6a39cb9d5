/*
 * Result codes for GetMaxAssets stream reads: success or unexpected failure.
 */
namespace Connecter.Model
{
    public enum GetMaxAssetsFromStreamStatus
    {
        Successful,
        FailedWithUnexpectedError
    }
}
