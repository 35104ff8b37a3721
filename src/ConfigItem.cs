interface ConfigItem
{
  /// <summary>
  /// Children and Group hold ValueKind values, not other ConfigItem instances.
  /// </summary>
  ValueKind[] Children { get; }
  ValueKind Group {get; set; }
  object Tag { get; set; }
  string Label { get; }
  bool IsActive { get; }

  bool Matches(ChangeEntry fileInfo);
  void Reset();
}
