namespace Evretia.Sound
{
    /// <summary>
    /// Tells why the processing of sound has ended.
    /// </summary>
    public enum SoundStreamingStatus
    {
        Stopped,
        Suspended
    }
}
