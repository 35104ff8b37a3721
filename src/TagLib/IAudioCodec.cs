namespace TagLib
{
    /// <summary>
    /// Adds audio properties to ICodec's duration, media types and description.
    /// </summary>
    public interface IAudioCodec : ICodec
    {
        int AudioBitrate { get; }

        int AudioSampleRate { get; }

        int AudioChannels { get; }
    }
}
