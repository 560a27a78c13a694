/*
 * Passes every read, write, seek and length call straight to the wrapped stream. When disposed, it
 * only flushes the wrapped stream and leaves it open. This lets code that disposes whatever stream
 * it is handed run over a stream the caller keeps using afterwards.
 */
using System.IO;

namespace NetworkLayer.Utilitaires
{
    // Enveloppe d'un flux dont la fermeture vide les tampons sans fermer le flux enveloppé.
    public class NonClosingStream : Stream
    {
        private readonly Stream _Inner;

        public NonClosingStream(Stream Inner)
        {
            _Inner = Inner;
        }

        public override bool CanRead { get { return _Inner.CanRead; } }
        public override bool CanSeek { get { return _Inner.CanSeek; } }
        public override bool CanWrite { get { return _Inner.CanWrite; } }
        public override long Length { get { return _Inner.Length; } }

        public override long Position
        {
            get { return _Inner.Position; }
            set { _Inner.Position = value; }
        }

        public override void Flush() { _Inner.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { return _Inner.Read(buffer, offset, count); }
        public override long Seek(long offset, SeekOrigin origin) { return _Inner.Seek(offset, origin); }
        public override void SetLength(long value) { _Inner.SetLength(value); }
        public override void Write(byte[] buffer, int offset, int count) { _Inner.Write(buffer, offset, count); }

        protected override void Dispose(bool disposing)
        {
            // Flush is skipped for a read-only inner stream. base.Dispose never touches _Inner, so
            // the inner stream stays open and must still be closed by its owner.
            if (disposing && _Inner.CanWrite)
                _Inner.Flush();
            base.Dispose(disposing);
        }
    }
}
