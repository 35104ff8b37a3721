namespace TagLib
{
    /// <summary>
    /// Extends ICodec with frame size only. Audio properties come from IAudioCodec.
    /// </summary>
    public interface IVideoCodec : ICodec
    {
        int VideoWidth { get; }

        int VideoHeight { get; }
    }
}
