
/*
 * Numeric reason codes for data write failures involving repository paths.
 */
namespace Connecter.Model
{
    public static class DataWriteExceptionReasons
    {
        public const ushort RepositoryPathAlreadyExists = 2000;
        public const ushort RepositoryPathDoesNotExistInFS = 2001;
    }
}
