using System;
using System.Collections.Generic;
using System.IO;
using Evretia.Sound.Formats;

namespace Evretia.Sound.Filters
{
    /// <summary>
    /// Runs its filters one after another: what one filter writes to its output is the next
    /// one's input, and the last one writes to the stream the pipeline is made with.
    /// </summary>
    public class SoundFilterPipeline : ISoundFilterPipeline
    {
        private readonly ISoundFormat _format;
        private readonly Stream _output;
        private readonly List<SoundFilter> _filters = new List<SoundFilter>();

        public SoundFilterPipeline(ISoundFormat format, Stream output)
        {
            _format = format;
            _output = output;
        }

        public IList<SoundFilter> Filters
        {
            get { return _filters; }
        }

        /// <summary>
        /// Gets the stream that sound is written to, the input of the first filter.
        /// </summary>
        public Stream Input
        {
            get { return _filters[0].Input; }
        }

        /// <summary>
        /// Joins the filters and starts the processing of sound.
        /// </summary>
        public void Start()
        {
            ISoundFormat format = _format;
            for (int i = 0; i < _filters.Count; i++)
            {
                SoundFilter filter = _filters[i];
                if (filter.RequiredInputFormatType != null && !filter.RequiredInputFormatType.IsInstanceOfType(format))
                {
                    throw new ArgumentException("Filter " + filter.GetType().Name + " requires " + filter.RequiredInputFormatType.Name + " input.");
                }
                filter.InputFormat = format;
                filter.Output = i + 1 < _filters.Count ? _filters[i + 1].Input : _output;
                format = filter.OutputFormat;
            }
            foreach (SoundFilter filter in _filters)
            {
                filter.OnStreamingStartedResumed();
            }
        }

        /// <summary>
        /// Stops the processing of sound, so that what each filter buffered runs on to the end.
        /// </summary>
        public void Stop()
        {
            foreach (SoundFilter filter in _filters)
            {
                filter.OnStreamingStoppedSuspended(SoundStreamingStatus.Stopped);
            }
        }
    }
}
