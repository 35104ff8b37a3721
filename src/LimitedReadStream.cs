/*
 * Wraps another stream and passes every member straight through, but Read adds each returned byte
 * count to a running total and throws once that total exceeds a cap given in megabytes. Seeks,
 * writes and length changes leave the total alone, and the public BytesRead setter lets a caller
 * reset it.
 */
using System;
using System.Diagnostics;
using System.IO;

internal sealed class LimitedReadStream : Stream
{
    readonly Stream m_internalStream;
    readonly long MaxReadBytesInternal;
    readonly Stopwatch Stopwatch;

    public long MaxReadBytes { get { return MaxReadBytesInternal; } }
    long TotalBytesReadInternal = 0;
    public long BytesRead { get { return TotalBytesReadInternal; } set { TotalBytesReadInternal = value; } }
    public LimitedReadStream(Stream internalStream, int maxReadMb)
    {
        m_internalStream = internalStream;
        // Casting to long before multiplying keeps large caps from overflowing int, e.g. 4096 MB
        // gives 4,294,967,296 bytes.
        MaxReadBytesInternal = (long)maxReadMb * 1024 * 1024;
        Stopwatch = Stopwatch.StartNew();
    }

    public override bool CanRead => m_internalStream.CanRead;

    public override bool CanSeek => m_internalStream.CanSeek;

    public override bool CanWrite => m_internalStream.CanWrite;

    public override long Length => m_internalStream.Length;

    public override long Position { get => m_internalStream.Position; set => m_internalStream.Position = value; }

    public override void Flush()
    {
        m_internalStream.Flush();
    }
    public override int Read(byte[] buffer, int offset, int count)
    {
        int bytesRead = m_internalStream.ReadFullyAt(buffer, offset, count);
        BytesRead += bytesRead;
        // The check is strict, so with a 1 MB cap exactly 1,048,576 bytes succeed; the next byte
        // throws, after the buffer is already filled and counted.
        if (BytesRead > MaxReadBytes)
        {
            throw new Exception($"MaxReadBytes limit {MaxReadBytes} reached for file '{m_internalStream}'.");
        }
        return bytesRead;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        return m_internalStream.Seek(offset, origin);
    }

    public override void SetLength(long value)
    {
        m_internalStream.SetLength(value);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        m_internalStream.Write(buffer, offset, count);
    }
}
