/*
 * Per-file state that a loader fills in, with comparisons against a ChangeEntry and copying into
 * one.
 */
using System;

public interface IFileInfoLoader
{
  uint FileId { get; set; }
  int Index { get; }
  FileHash ContentHash { get; set; }
  bool IsSelected { get; set; }
  bool IsHidden { get; set; }
  /// <summary>
  /// IsReadOnly alone among the flags has no setter.
  /// </summary>
  bool IsReadOnly { get; }
  bool IsLocked { get; set; }
  bool IsMarked { get; set; }
  long ByteCount { get; set; }
  void SetFragmentsCount(int fragmentsCount);
  void SetTimestamp(DateTime dateTime);
  int CompareByFileIndex(ChangeEntry entry);
  int CompareBySize(ChangeEntry entry);
  DateTime GetTimestamp(ChangeEntry entry);
  Int64 GetLength(ChangeEntry entry);
  void CopyTo(ChangeEntry target);
}
