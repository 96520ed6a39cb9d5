namespace sybelio.IO
{
    using System;
    using System.IO;

    /// <summary>
    /// Passes every call on to the wrapped stream. Disposing it lets go of the wrapped stream
    /// without closing it, so a consumer that keeps the wrapper (such as a WPF decoder) no longer
    /// keeps the wrapped stream and its buffer alive; the owner still closes the wrapped stream.
    /// </summary>
    public class WrappingStream : Stream
    {
        private Stream mStream;

        public WrappingStream(Stream streamBase)
        {
            if (streamBase == null)
                throw new ArgumentNullException(nameof(streamBase));

            mStream = streamBase;
        }

        public override bool CanRead { get { return mStream != null && mStream.CanRead; } }

        public override bool CanSeek { get { return mStream != null && mStream.CanSeek; } }

        public override bool CanWrite { get { return mStream != null && mStream.CanWrite; } }

        public override long Length { get { return WrappedStream.Length; } }

        public override long Position
        {
            get { return WrappedStream.Position; }
            set { WrappedStream.Position = value; }
        }

        public override void Flush()
        {
            WrappedStream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return WrappedStream.Read(buffer, offset, count);
        }

        public override int ReadByte()
        {
            return WrappedStream.ReadByte();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return WrappedStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            WrappedStream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            WrappedStream.Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            // Only the reference is dropped; the wrapped stream stays open for its owner.
            mStream = null;
            base.Dispose(disposing);
        }

        private Stream WrappedStream
        {
            get
            {
                if (mStream == null)
                    throw new ObjectDisposedException(GetType().Name);

                return mStream;
            }
        }
    }
}
