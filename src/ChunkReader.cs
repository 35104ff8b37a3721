using System.Collections.Generic;
using System.IO;

/// <summary>
///   Finds regions of JPEG data: the EXIF block and the compressed pixels.
/// </summary>
public static class ChunkReader
{
  /// <summary>The JPEG end-of-image marker.</summary>
  public static readonly byte[] Delimiter = { 0xFF, 0xD9 };

  public struct Region
  {
    public long Offset;
    public long Length;

    public Region(long offset, long length)
    {
      Offset = offset;
      Length = length;
    }
  }

  /// <summary>Counts how often the two-byte delimiter occurs in the first count bytes of the buffer.</summary>
  public static long CountDelimiters(byte[] buffer, int count, byte[] delimiter)
  {
    long result = 0;
    for (var i = 0; i + 1 < count; i++)
    {
      if (buffer[i] == delimiter[0] && buffer[i + 1] == delimiter[1])
        result++;
    }

    return result;
  }

  /// <summary>
  ///   Walks the JPEG segments from the current start of the stream and returns the EXIF payload and the
  ///   compressed pixel data (from the start of scan to the end of the stream). Empty for other data.
  /// </summary>
  public static List<Region> JpegExifPixels(Stream stream)
  {
    var result = new List<Region>();
    var reader = new BinaryReader(stream);
    var length = stream.Length;
    if (length < 4 || reader.ReadByte() != 0xFF || reader.ReadByte() != 0xD8)
      return result;

    while (stream.Position + 4 <= length)
    {
      if (reader.ReadByte() != 0xFF)
        break;

      var marker = reader.ReadByte();
      if (marker == 0xFF)
      {
        stream.Position--;
        continue;
      }

      var size = (reader.ReadByte() << 8) | reader.ReadByte();
      var payload = stream.Position;
      if (marker == 0xE1)
        result.Add(new Region(payload, size - 2));

      if (marker == 0xDA)
      {
        var start = payload + size - 2;
        result.Add(new Region(start, length - start));
        break;
      }

      stream.Position = payload + size - 2;
    }

    return result;
  }
}
