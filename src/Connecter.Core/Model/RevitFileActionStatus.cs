/*
 * None, not Successful, is zero, so a default value means there is no outcome yet.
 */
namespace Connecter.Model
{
    public enum RevitFileActionStatus
    {
        None = 0,
        Failed = 1,
        Successful = 2,
        ServiceNotAvailable = 3,
        FileContentNotAvailableOnDisk = 4
    };
}
