/*
 * Three-way byte-backed setting; Auto, value zero, is the default.
 */
using System.Reflection;

namespace DuplicateSearcher.Enums
{
  [Obfuscation(Exclude = true, ApplyToMembers = true, StripAfterObfuscation = true)]
  public enum AutoBool : byte
  {
    Auto,
    Yes,
    No
  }
}
