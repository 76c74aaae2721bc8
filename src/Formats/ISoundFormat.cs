namespace Evretia.Sound.Formats
{
    /// <summary>
    /// Represents a format of some audio data.
    /// </summary>
    public interface ISoundFormat
    {
        /// <summary>
        /// Gets the class name of the intended <see cref="ISoundFormat"/> instance.
        /// </summary>
        string FormatClassName { get; }

        /// <summary>
        /// Gets the human-readable description of the format in more details.
        /// </summary>
        string Description { get; }
    }
}
