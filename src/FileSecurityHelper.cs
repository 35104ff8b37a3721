/*
 * Answers capability questions about a drive Category from its attribute flags, and reads or
 * writes the access-control list of a ChangeEntry's file. Network drives with certain volume
 * labels count as qualifying before any flag is checked. Access rules are folded per identity,
 * sorted and cached by path text, and every cache access goes through one lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;



public static class FileSecurityHelper
{
private static readonly Dictionary<string, IList<AclEntry>> accessRuleCache = new Dictionary<string, IList<AclEntry>>();
public static bool SupportsHardLinks(Category category)
{
// Only a network drive with a matching label short-circuits to true. Every other drive is decided
// by the hard-link flag.
if (category.DriveKind == System.IO.DriveType.Network)
{
string volumeLabel = category.VolumeLabel;
if (volumeLabel.StartsWith(StringTable.Get(989))||volumeLabel== StringTable.Get(990))
{
ErrorLogger.WriteInfo($"{category}{StringTable.Get(991)}{volumeLabel}");
return true;
}
}
return category.Attributes.HasFlag(FileAttributeHelper.AccessFlags.SupportsHardLinks);
}
public static bool SupportsReparsePoints(Category category)
{
FileAttributeHelper.AccessFlags flags;
bool supported;
string msg;
if (category.DriveKind == System.IO.DriveType.Network)
{
string volumeLabel = category.VolumeLabel;
if (volumeLabel.StartsWith(StringTable.Get(989))||volumeLabel==StringTable.Get(990))
{
ErrorLogger.WriteInfo($"{category}{StringTable.Get(992)}{volumeLabel}");
return true;
}
}
flags = category.Attributes;
supported = flags.HasFlag(FileAttributeHelper.AccessFlags.SupportsReparsePoints);
if (!supported)
{
msg = $"{category}{StringTable.Get(993)}{category.DescribeFlags()}";
}
else
{
msg = $"{category}{StringTable.Get(994)}{category.DescribeFlags()}";
}
ErrorLogger.WriteInfo(msg);
return supported;
}
public static bool SupportsCompression(Category category)
{
return category.Attributes.HasFlag(FileAttributeHelper.AccessFlags.FileCompression);
}
public static void ClearAccessCache()
{
lock (CoreExtensions.GetSyncRoot(accessRuleCache))
{
accessRuleCache.Clear();
}
}
public static IList<AclEntry> GetCachedAccessRules(this ChangeEntry entry, bool refresh)
{
if (!refresh)
{
lock (CoreExtensions.GetSyncRoot(accessRuleCache))
{
// A cached null counts as a miss. The lock is released before the rules are read, so two callers
// may read the same file, and the later write wins.
if (accessRuleCache.TryGetValue(NativePath.ToText(entry.Path), out IList<AclEntry> value) && value != null)
{
return value;
}
}
}
try
{
AuthorizationRuleCollection accessRules = entry.GetFileSecurity().GetAccessRules(includeExplicit: true, includeInherited: true, typeof(NTAccount));
List<AclEntry> list = new List<AclEntry>(accessRules.Count);
for (int i = 0; i < accessRules.Count; i++)
{
if (accessRules[i] is FileSystemAccessRule fileSystemAccessRule)
{
AclEntry aclEntry = new AclEntry(fileSystemAccessRule);
// Rules naming the same identity are merged into the first entry for it, which leaves one entry
// per identity.
AclEntry existing = FindMatchingRule(list, aclEntry);
if (existing != null)
{
existing.Merge(fileSystemAccessRule);
}
else
{
list.Add(aclEntry);
}
}
}
list.Sort(AclEntry.Compare);



lock (CoreExtensions.GetSyncRoot(accessRuleCache))
{
accessRuleCache[NativePath.ToText(entry.Path)] = list;
}



return list;
}
catch (Exception ex)
{
// The empty result is not cached, so the next call tries again.
ErrorLogger.WriteError(ex, StringTable.Get(995));
return Array.Empty<AclEntry>();
}
}
public static FileSecurity GetFileSecurity(this ChangeEntry entry)
{
string path = NativePath.ToText(entry.Path);
// A path of 260 characters or more is replaced by the entry's short path, or by a computed one,
// when that is shorter. Only a path that is still too long is opened through PathHandle, which is
// disposed once the security object is built.
if (path.Length >= 260)
{
path=(entry.ShortPath.Length < 260) ? NativePath.ToText(entry.ShortPath) : FileAttributeHelper.GetShortPath(path);
}
if (path.Length < 260)
{
return new FileSecurity(path, AccessControlSections.All);
}
PathHandle handle = new PathHandle(NativePath.FromText(path));
try
{
return new FileSecurity(NativePath.ToText(handle.Path), AccessControlSections.All);
}
finally
{
handle?.Dispose();
}
}
public static void SetFileSecurity(this ChangeEntry entry, FileSecurity security)
{
try
{
string path = NativePath.ToText(entry.Path);
if (path.Length >= 260)
{
path=(entry.ShortPath.Length < 260) ? NativePath.ToText(entry.ShortPath) : FileAttributeHelper.GetShortPath(path);
}
// Unlike GetFileSecurity, this method has no PathHandle fallback, and any error is logged and
// rethrown.
new FileInfo(path).SetAccessControl(security);
}
catch (Exception ex)
{
ErrorLogger.WriteError(ex, StringTable.Get(996));
throw;
}
}
public static AclEntry FindMatchingRule(IEnumerable<AclEntry> rules, AclEntry target)
{
// Returns the first non-null rule with an equal identity, or null when none matches.
return rules.FirstOrDefault(rule => rule != null && rule.Identity == target.Identity);
}
}
