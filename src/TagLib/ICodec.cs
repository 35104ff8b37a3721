using System;

namespace TagLib
{
    /// <summary>
    /// Common base that the audio, video and photo codec interfaces extend.
    /// </summary>
    public interface ICodec
    {
        TimeSpan Duration { get; }

        MediaTypes MediaTypes { get; }

        string Description { get; }
    }
}
