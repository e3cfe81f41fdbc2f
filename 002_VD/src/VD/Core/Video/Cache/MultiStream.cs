using System;
using System.Collections.Generic;
using System.IO;

namespace VD.Core.Video.Cache
{
    /// <summary>
    /// One read-only stream made of several read one after another (for the cache: an HTTP header
    /// and then the cached file). It owns the streams and closes them with itself.
    /// </summary>
    public class MultiStream : Stream
    {
        private readonly List<Stream> _streams = new List<Stream>();
        private long _position;

        public void AddStream(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            _streams.Add(stream);
        }

        public override bool CanRead => true;

        public override bool CanSeek
        {
            get { return _streams.TrueForAll(s => s.CanSeek); }
        }

        public override bool CanWrite => false;

        public override long Length
        {
            get
            {
                long length = 0;
                foreach (var stream in _streams)
                    length += stream.Length;
                return length;
            }
        }

        public override long Position
        {
            get { return _position; }
            set { Seek(value, SeekOrigin.Begin); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int total = 0;
            long start = 0;
            foreach (var stream in _streams)
            {
                long length = stream.Length;
                if (_position < start + length && count > 0)
                {
                    stream.Position = _position - start;
                    int read;
                    while (count > 0 && (read = stream.Read(buffer, offset, count)) > 0)
                    {
                        offset += read;
                        count -= read;
                        total += read;
                        _position += read;
                    }
                }
                start += length;
                if (count == 0)
                    break;
            }
            return total;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            long target;
            switch (origin)
            {
                case SeekOrigin.Current:
                    target = _position + offset;
                    break;
                case SeekOrigin.End:
                    target = Length + offset;
                    break;
                default:
                    target = offset;
                    break;
            }
            if (target < 0)
                throw new IOException("Seek before the start of the stream.");
            _position = target;
            return _position;
        }

        public override void Flush()
        {
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var stream in _streams)
                    stream.Dispose();
                _streams.Clear();
            }
            base.Dispose(disposing);
        }
    }
}
