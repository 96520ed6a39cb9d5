/*
 * Immutable outcome of deleting one file, built only through the two factory methods. Both keep
 * the path. A success has a null Exception, and a failure holds the caught exception. The private
 * constructor keeps the flag and the exception consistent.
 */
namespace sybelio.IO
{
    public sealed class FileDeleteResult
    {
        public static FileDeleteResult SuccessfulResult(string fileFullPath)
        {
            return new FileDeleteResult(true, fileFullPath, null);
        }

        public static FileDeleteResult FailedResult(string fileFullPath, System.Exception ex)
        {
            return new FileDeleteResult(false, fileFullPath, ex);
        }

        public bool IsSuccessful { get; private set; }

        public string FileFullPath { get; private set; }

        public System.Exception Exception { get; private set; }

        private FileDeleteResult(bool isSuccesful, string fileFullPath, System.Exception exception)
        {
            IsSuccessful = isSuccesful;
            FileFullPath = fileFullPath;
            Exception = exception;
        }
    }
}
