using TagLib;

/// <summary>
///   The part of a file that is hashed and compared (the media payload of a tagged file), what was found
///   about it, and its hash group.
/// </summary>
public interface IHashState
{
  ChangeEntry Source { get; }
  long PayloadLength { get; }
  long PayloadStart { get; }
  string TagText { get; }
  Properties MediaProperties { get; }
  string MimeType { get; }
  FileHash ExtraData { get; set; }
  int Priority { get; set; }
  int HashGroup { get; set; }

  long GetPayloadLength(bool forceFetch = false);
  void CopyFrom(IHashState file);
}
