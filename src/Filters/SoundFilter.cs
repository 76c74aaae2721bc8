using System;
using System.IO;

using Evretia.Sound.Formats;

namespace Evretia.Sound.Filters
{
    /// <summary>
    /// Represents an abstract sound filter that modifies raw audio data.
    /// </summary>
    public abstract class SoundFilter
    {
        #region Extensibility

        /// <summary>
        /// Override to specify what format of input does this filter requires or <see langword="null"/> to accept any format. Example: return typeof(PcmSoundFormat).
        /// </summary>
        public abstract Type RequiredInputFormatType { get; }

        /// <summary>
        /// Resumes or starts processing of sound.
        /// </summary>
        protected internal virtual void OnStreamingStartedResumed()
        {
        }

        /// <summary>
        /// Suspends or stops processing of sound.
        /// </summary>
        protected internal virtual void OnStreamingStoppedSuspended(SoundStreamingStatus streamingStatus)
        {
        }

        #endregion

        /// <summary>
        /// Gets the stream used by this filter for input of raw data. See also <seealso cref="RequiredInputFormatType"/>.
        /// </summary>
        public abstract Stream Input { get; }

        /// <summary>
        /// Gets the format of the stream used by this filter for output of raw data. To connect to stream use <see cref="Output"/> property.
        /// </summary>
        public abstract ISoundFormat OutputFormat { get; }

        /// <summary>
        /// Gets the format of the stream used by this filter for input of raw data.
        /// </summary>
        public ISoundFormat InputFormat { get; internal set; }

        /// <summary>
        /// Gets the stream used by this filter for output of raw data.
        /// </summary>
        public Stream Output { get; internal set; }
    }
}
