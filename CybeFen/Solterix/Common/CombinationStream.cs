using System;
using System.Collections.Generic;
using System.IO;

namespace Solterix.Common
{
    /// <summary>
    /// Reads the given streams one after another as one stream; disposing it disposes them.
    /// </summary>
    public class CombinationStream : Stream
    {
        private readonly IList<Stream> _streams;
        private int _current;

        public CombinationStream(IList<Stream> streams)
        {
            _streams = streams;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            while (_current < _streams.Count)
            {
                int read = _streams[_current].Read(buffer, offset, count);
                if (read > 0)
                {
                    return read;
                }
                _current++;
            }
            return 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var stream in _streams)
                {
                    stream.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
