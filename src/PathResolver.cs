/*
 * Maps a path to the real location behind reparse points and mapped drive letters, caching each
 * answer, and provides an accumulating high-resolution timer. Resolution recurses through parents,
 * so one deep path fills the cache for every ancestor. Drive mappings load once and stay until
 * ResetCaches clears both caches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

public static class PathResolver
{
private static readonly ConcurrentDictionary<string,string> resolvedPaths=new ConcurrentDictionary<string,string>();
private static List<(string,string)>? driveMappings;
public static void ResetCaches()
{
driveMappings=null;
resolvedPaths.Clear();
}
/// <summary>
/// 指定したパスにジャンクションがあれば、実際のパスを返す。
/// </summary>
/// <param name="path"></param>
/// <returns></returns>
public static NativePath ResolveFinalPath(NativePath path)
{
string? text=DictionaryExtensions.GetConcurrentValueOrNull(resolvedPaths,NativePath.ToText(path));
if(text!=null)
{
return NativePath.FromText(text);
}
FileAttributes fileAttributes=FileAttributeHelper.GetAttributes(NativePath.ToText(path),true);
// For a non-directory, the result is the resolved containing directory rather than the file
// itself. Recursion stops at the root, where the parent equals the path.
if(!fileAttributes.HasFlag(FileAttributes.Directory))
{
if(NativePath.ToText(path.GetParent(false))==NativePath.ToText(path))
{
return path;
}
return ResolveFinalPath(path.GetParent(false));
}
if(DriveInfoFormatter.IsReparsePoint(fileAttributes))
{
text=FileAttributeHelper.GetReparseTarget(NativePath.ToText(path));
if(text!=null)
{
// A target containing this marker is cached and returned as it is, with no further resolution.
if(text.IndexOf(StringTable.Get(997),StringComparison.Ordinal)>=0)
{
resolvedPaths[NativePath.ToText(path)]=text;
return NativePath.FromText(text);
}
// A target equal to the path itself is returned unchanged, which prevents endless recursion.
if(text==NativePath.ToText(path))
{
return path;
}
text=NativePath.ToText(ResolveFinalPath(NativePath.FromText(text)));
}
}
else
{
string pathText=NativePath.ToText(path);
// A drive root such as "X:\" is looked up in the device mappings. When the matching target starts
// with the prefix string, that prefix is stripped and the remainder becomes the result.
if(path.Length==3&&pathText[1]==':')
{
var mappings=driveMappings??=FileAttributeHelper.GetDosDeviceMappings();
text=NativePath.ToText(path);
foreach(var mapping in mappings)
{
if(pathText.StartsWith(mapping.Item1,StringComparison.OrdinalIgnoreCase)&&mapping.Item2.StartsWith(StringTable.Get(998),StringComparison.Ordinal))
{
text=mapping.Item2[StringTable.Get(998).Length..];
break;
}
}
}
else
{
NativePath parentPath=path.GetParent(false);
if(parentPath.IsValid&&NativePath.ToText(parentPath)!=NativePath.ToText(path))
{
NativePath parentResult=ResolveFinalPath(parentPath);
if(parentResult.IsValid)
{
text=NativePath.ToText(path);
// The file name is re-attached only when the parent resolved to a different location.
if(NativePath.ToText(parentResult)!=NativePath.ToText(parentPath))
{
text=NativePath.ToText(parentResult.Combine(NativePath.ToText(path.GetFileName())));
}
}
}
else
{
text=NativePath.ToText(path);
}
}
}
if(text!=null)
{
// When the result is itself a cached key, its stored resolution is used instead, one hop further.
var storedResolution=DictionaryExtensions.GetConcurrentValueOrNull(resolvedPaths,text);
if(storedResolution!=null)
{
text=storedResolution;
}
resolvedPaths[NativePath.ToText(path)]=text;
}
return NativePath.FromText(text);
}
}
public struct IoMeter
{
public static readonly bool IsHighResolution;
public static readonly long Frequency;
public static readonly double MillisecondsPerTick;
static IoMeter()
{
if(!FileAttributeHelper.NativeMethods.QueryPerformanceFrequency(out Frequency))
{
MillisecondsPerTick=1.0;
}
IsHighResolution=true;
// For example, a frequency of 10,000,000 gives 0.0001 ms per tick.
MillisecondsPerTick=1000.0/Frequency;
}
[MethodImpl(MethodImplOptions.AggressiveInlining)]
public static IoMeter StartNew()
{
IoMeter result=default(IoMeter);
FileAttributeHelper.NativeMethods.QueryPerformanceCounter(out result.startTimestamp);
return result;
}
private long startTimestamp;
private long elapsed;
public long ElapsedTicks
{
get
{
if(IsRunning)
{
FileAttributeHelper.NativeMethods.QueryPerformanceCounter(out var counter);
// Adds the running interval to the earlier total. With 500 ticks saved, a start of 1,000 and a
// current count of 1,300, the result is 800.
return elapsed-startTimestamp+counter;
}
return elapsed;
}
}
public bool IsRunning=>startTimestamp>0;
[MethodImpl(MethodImplOptions.AggressiveInlining)]
public void Start()
{
if(!IsRunning)
{
FileAttributeHelper.NativeMethods.QueryPerformanceCounter(out startTimestamp);
}
}
/// <summary>
/// Stop folds the interval into elapsed without resetting it and zeroes the start, so a later Start
/// continues the same total.
/// </summary>
public long Stop()
{
if(IsRunning)
{
FileAttributeHelper.NativeMethods.QueryPerformanceCounter(out var counter);
elapsed+=counter-startTimestamp;
startTimestamp=0L;
}
return elapsed;
}
public double ElapsedMilliseconds=>ElapsedTicks*MillisecondsPerTick;
public double ElapsedMicroseconds=>1000*ElapsedTicks*MillisecondsPerTick;
public TimeSpan Elapsed=>TimeSpan.FromMilliseconds(ElapsedMilliseconds);
public override string ToString()
{
return $"{nameof(ElapsedTicks)}: {ElapsedTicks}, {nameof(ElapsedMilliseconds)}: {ElapsedMilliseconds}, {nameof(ElapsedMicroseconds)}: {ElapsedMicroseconds}, {nameof(Elapsed)}: {Elapsed}";
}
}
