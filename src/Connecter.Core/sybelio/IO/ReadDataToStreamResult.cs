/*
 * Carries the outcome of reading data into a stream, with success decided only by whether a stream
 * is present.
 */
namespace sybelio.IO {
    using System;
    using System.IO;

    public class ReadDataToStreamResult {

        public static ReadDataToStreamResult Failed(Exception ex) {
            return new ReadDataToStreamResult(null, ex);
        }

        public static ReadDataToStreamResult Successful(MemoryStream stream) {
            return new ReadDataToStreamResult(stream, null);
        }

        public Stream Stream { get; private set; }

        public bool HasFailed {
            get { return !this.IsSuccessful; }
        }

        public bool IsSuccessful {
            // A result built with both a stream and an exception still counts as successful, and
            // Successful(null) counts as failed.
            get { return this.Stream != null; }
        }

        public Exception Exception { get; private set; }

        public ReadDataToStreamResult(Stream stream, Exception exception) {
            this.Stream    = stream;
            this.Exception = exception;
        }
    }
}
