using System;
using System.Diagnostics;

/// <summary>
///   A row of the results: a scanned file (<see cref="FileEntry" />) or an entry inside a container
///   (<see cref="ArchiveEntry" />).
/// </summary>
public interface ChangeEntry
{
  string Name { get; }
  string EntryName { get; set; }
  string Label { get; }
  string DisplayName { get; }
  string FilePath { get; }
  string Extension { get; }
  string TargetPath { get; }
  string LinkTarget { get; }
  string FullPathWithEndSeparator { get; }
  string Description { get; }
  string Hash { get; }
  string[] LinkageList { get; set; }

  NativePath Path { get; }
  NativePath NativeFullPath { get; }
  NativePath ShortPath { get; }
  NativePath RelativePath { get; }

  Category Category { get; }
  Category ParentDirectory { get; set; }
  Category ParentRoot { get; }
  Category SourceDirectory { get; }
  Category TargetDirectory { get; }
  Category Container { get; }
  Category AbsolutePath { get; }
  Category LinkTargetItem { get; }

  long Size { get; }
  long ValidLength { get; set; }
  long TotalLength { get; }
  long PathId { get; }
  uint Flags { get; set; }
  int Priority { get; set; }
  int Depth { get; }
  int Revision { get; }
  uint EntryId { get; }
  uint InodeNumber { get; }
  int GroupNumber { get; set; }
  uint GroupId { get; }
  int HashGroup { get; set; }
  int NameWidth { get; }
  int LinkCount { get; }
  int CopyCount { get; set; }
  DateTime ModifiedTime { get; }

  FileIdentity Identity { get; }
  FileHash Group { get; set; }
  IHashState HashState { get; }
  FileVersionInfo VersionInfo { get; }
  TagLib.Tag Metadata { get; set; }

  bool IsSymlink { get; }
  bool IsSizeExact { get; }
  bool IsHashed { get; }
  bool IsSelected { get; set; }
  bool IsDirty { get; set; }
  bool IsPlaceholder { get; }
  bool HasInternalStream { get; }
  bool IsMarked { get; set; }
  bool IsChecked { get; set; }
  bool IsSuspended { get; set; }
  bool IsFlagged { get; set; }
  bool IsPinned { get; set; }
  bool IsHighlighted { get; set; }
  bool IsGroupRootRow { get; }
  bool IsMultipleHardLink { get; }
  bool HasChildren { get; }
  bool IsFile { get; }
  bool IsEncrypted { get; set; }
  bool IsCompressed { get; set; }
  bool IsDirectory { get; set; }
  bool IsLoaded { get; set; }
  bool IsReadOnly { get; set; }
  bool IsSystem { get; set; }
  bool IsHidden { get; set; }
  bool IsSealed { get; set; }
  bool IsModified { get; set; }
  bool Exists { get; set; }
  bool IsDeleted { get; }
  bool IsVirtual { get; }
  bool IsPending { get; }
  bool IsExcluded { get; }

  bool IsSameContentAs(ChangeEntry other);
  bool IsSameLinkAs(ChangeEntry other);
  bool IsSameGroup(ChangeEntry other);
  bool IsParentOf(ChangeEntry other);
  bool IsChildOf(ChangeEntry other);
  bool CanMoveTo(ChangeEntry other);
  bool CanCopyTo(ChangeEntry other);
  uint GetEntryId();
  void Release();
  void Attach(ChangeEntry other);
}
