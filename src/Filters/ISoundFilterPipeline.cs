using System.Collections.Generic;

namespace Evretia.Sound.Filters
{
    /// <summary>
    /// Represents a pipeline of sound filters.
    /// </summary>
    public interface ISoundFilterPipeline
    {
        /// <summary>
        /// Gets the list of filters processed in the pipeline. See <see cref="SoundFilter"/>.
        /// </summary>
        IList<SoundFilter> Filters { get; }
    }
}
