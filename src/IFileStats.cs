/*
 * File statistics exposed through getters only: length, attributes, hash, last write time,
 * allocated size and path.
 */
using System;
using System.IO;

public interface IFileStats
{
  long ByteLength { get; }
  int Attributes { get; }
  string Hash { get; }
  DateTimeOffset LastWriteTime { get; }
  long AllocatedSize { get; }
  string Path { get; }
}
