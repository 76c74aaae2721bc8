namespace Evretia.Sound.Formats
{
    /// <summary>
    /// Represents raw PCM audio data.
    /// </summary>
    public class PcmSoundFormat : ISoundFormat
    {
        public PcmSoundFormat(int bitsPerSample)
        {
            BitsPerSample = bitsPerSample;
        }

        /// <summary>
        /// Gets the size of one sample in bits.
        /// </summary>
        public int BitsPerSample { get; private set; }

        public string FormatClassName
        {
            get { return GetType().FullName; }
        }

        public string Description
        {
            get { return "PCM, " + BitsPerSample + " bits per sample"; }
        }
    }
}
