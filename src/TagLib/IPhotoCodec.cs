namespace TagLib
{
    /// <summary>
    /// Extends ICodec. Width and height are ints, as in IVideoCodec.
    /// </summary>
    public interface IPhotoCodec : ICodec
    {
        int PhotoWidth { get; }

        int PhotoHeight { get; }

        int PhotoQuality { get; }
    }
}
