/*
 * Wraps a FileStream as a forward-only reader that reports read progress through three events. The
 * length is captured once at construction. Each Read forwards to the inner stream and adds the
 * returned count to a running total. It raises ProgressStarted while nothing has been read yet,
 * ProgressChanged after every call, and ProgressFinished whenever the total has reached the
 * captured length. Position reports the running total, while Seek, SetLength and Write throw
 * NotSupportedException.
 */
using System;
using System.IO;

namespace PelvoNo.Utils
{
    public class ProgressFileStream : Stream
    {
        private readonly FileStream _stream;
        private readonly long _streamLength;
        private long _totalBytesRead;

        // Defines the ProgressStarted event.
        public event EventHandler<ProgressStartedEventArgs> ProgressStarted;

        public class ProgressStartedEventArgs : EventArgs
        {
            public long Length;

            public ProgressStartedEventArgs(long length) => this.Length = length;
        }

        // Defines the ProgressFinished event.
        public event EventHandler<EventArgs> ProgressFinished;

        // Defines the ProgressChanged event.
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public class ProgressChangedEventArgs : EventArgs
        {
            public long BytesRead;

            public ProgressChangedEventArgs(long bytesRead) => this.BytesRead = bytesRead;
        }

        public ProgressFileStream(FileStream fileStream)
        {
            this._stream = fileStream;
            this._streamLength = this._stream.Length;
            this._totalBytesRead = 0;
            ProgressStarted?.Invoke(this, new ProgressStartedEventArgs(_streamLength));
        }

        public double GetProgress()
        {
            // Divides by the inner stream's current length rather than the captured one, so 512
            // bytes read of 2048 gives 0.25. An empty file gives 0.0/0, which is NaN.
            return (double)this._totalBytesRead / this._stream.Length;
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override void Flush()
        {

        }

        public override long Length => this._streamLength;

        public override long Position
        {
            get => this._totalBytesRead;
            set =>  throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = this._stream.Read(buffer, offset, count);

            // The check runs after the inner read but before the total is updated. It therefore
            // fires on every call until some bytes arrive, including zero-byte reads.
            if (this._totalBytesRead == 0)
            {
                ProgressStarted?.Invoke(this, new ProgressStartedEventArgs(this._streamLength));
            }

            this._totalBytesRead += read;
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this._totalBytesRead));

            // Compares against the length captured at construction. Once that is reached, every
            // later call raises the event again, including zero-byte reads at end of file.
            if (this._totalBytesRead >= this._streamLength)
                ProgressFinished?.Invoke(this, new EventArgs());

            return read;
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }

}
