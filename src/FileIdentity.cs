/*
 * Identifies a file by its 64-bit file index together with its volume name, so that two paths to
 * the same file compare equal.
 */
using System;

public readonly struct FileIdentity: IEquatable<FileIdentity>
{
private readonly ulong fileIndexValue;
private readonly string volumeNameValue;
public ulong FileIndex=>fileIndexValue;
public string VolumeName=>volumeNameValue;
public bool IsValid=>!IsEmpty;
/// <summary>
/// An index of zero marks the empty identity whatever the volume name, as Empty produces.
/// </summary>
public bool IsEmpty=>FileIndex==0uL;
public FileIdentity(FileAttributeHelper.FileStatus info,string volumeName)
{
fileIndexValue=ValueExtensions.CombineUnsigned(info.FileIndexHigh,info.FileIndexLow);
volumeNameValue=volumeName;
}
public FileIdentity(ulong fileIndex,string volumeName)
{
fileIndexValue=fileIndex;
volumeNameValue=volumeName;
}
public bool Equals(FileIdentity other)
{
// Both parts must match, and the volume name uses string equality, which is ordinal and
// case-sensitive.
return FileIndex==other.FileIndex&&VolumeName==other.VolumeName;
}
public override bool Equals(object? obj)
{
if(obj is FileIdentity identity){ return Equals(identity); }
return false;
}
public static bool Equal(FileIdentity left,FileIdentity right)
{
return left.Equals(right);
}
public static bool NotEqual(FileIdentity left,FileIdentity right)
{
return !left.Equals(right);
}
public override int GetHashCode()
{
return FileIndex.GetHashCode()^(VolumeName?.GetHashCode()??0);
}
public override string ToString()
{
return $"{FileIndex}/{VolumeName}";
}
public static FileIdentity Empty=>new FileIdentity(0uL,string.Empty);
}
