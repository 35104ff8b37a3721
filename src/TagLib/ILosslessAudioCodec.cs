namespace TagLib
{
    /// <summary>
    /// Extends nothing, so it is implemented alongside IAudioCodec, not instead of it.
    /// </summary>
    public interface ILosslessAudioCodec
    {
        int BitsPerSample { get; }
    }
}
