namespace sybelio.IO {
    using System;
    using Connecter.IO;

    /// <summary>
    /// Result of deleting a single file.
    /// </summary>
    public sealed class FileDeleteResult {

        /// <summary>
        /// The exception is always null on success.
        /// </summary>
        public static FileDeleteResult SuccessfulResult(string fileFullPath) {
            return new FileDeleteResult(true, fileFullPath, null);
        }

        /// <summary>
        /// The path is kept on failure so callers can report which file could not be deleted.
        /// </summary>
        public static FileDeleteResult FailedResult(string fileFullPath, Exception ex) {
            return new FileDeleteResult(false, fileFullPath, ex);
        }


        // Whether the file has been deleted
        public bool IsSuccessful {
            get;
            private set;
        }

        // The full path of file which has been deleted or failed to get deleted
        public string FileFullPath {
            get;
            private set;
        }

        // The exception which occured during attempted file deletion
        public Exception Exception {
            get;
            private set;
        }

        /// <summary>
        /// Private so that results are created only through the two factory methods.
        /// </summary>
        private FileDeleteResult(bool isSuccesful, string fileFullPath, Exception exception) {
            this.IsSuccessful = isSuccesful;
            this.FileFullPath = fileFullPath;
            this.Exception = exception;
        }
    }
}
