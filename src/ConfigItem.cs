interface ConfigItem
{
  /// <summary>
  /// AllowedKinds and Kind hold ValueKind values, not other ConfigItem instances.
  /// </summary>
  ValueKind[] AllowedKinds { get; }
  ValueKind Kind {get; set; }
  object Value { get; set; }
  object Tag { get; set; }
  string Label { get; }
  bool IsActive { get; }

  bool Matches(ChangeEntry fileInfo);
  void Clear();
}
