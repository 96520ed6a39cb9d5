/*
 * Event kinds as bits 1, 2 and 4, combinable by bitwise OR; All is 15.
 */
namespace Connecter.IO
{
    public enum FileSystemEvents
    {
        Created = 1,

        Deleted = 2,

        Changed = 4,

        All = 15
    }
}
