using System.IO;
using System.Text;

namespace Evretia.Sound.Filters
{
    /// <summary>
    /// Gathers all the sound written to <see cref="Input"/> and rewrites it to
    /// <see cref="SoundFilter.Output"/> at once when the streaming stops or is suspended.
    /// </summary>
    internal abstract class BufferFilter : SoundFilter
    {
        private readonly MemoryStream _buffer = new MemoryStream();

        public override Stream Input
        {
            get { return _buffer; }
        }

        protected internal override void OnStreamingStoppedSuspended(SoundStreamingStatus streamingStatus)
        {
            _buffer.Seek(0, SeekOrigin.Begin);
            using (BinaryReader input = new BinaryReader(_buffer, Encoding.UTF8, true))
            using (BinaryWriter output = new BinaryWriter(Output, Encoding.UTF8, true))
            {
                RewriteData(input, output);
            }
            _buffer.SetLength(0);
        }

        /// <summary>
        /// Rewrites the gathered data, read from position 0, to the output.
        /// </summary>
        protected abstract void RewriteData(BinaryReader input, BinaryWriter output);
    }
}
