/*
 * Times the byte-comparison routines of HashComparers and the delimiter counter of ChunkReader,
 * and turns each tick count into milliseconds. Each result becomes one line built from
 * string-table pieces plus the time, and that line is added to the results list, logged at info
 * level and printed to the console. RunByteBenchmarks works through buffers of 65,536, 20 and 32
 * bytes, and RunChecksumBenchmark makes one timed pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;



public static class Benchmarks
{
/// <summary>
/// NoOptimization keeps the JIT from dropping the loops below, whose comparison results are thrown
/// away.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining|MethodImplOptions.NoOptimization)]
public static void RunByteBenchmarks()
{
int size = 65536;
// Both buffers stay zero-filled, so every comparison sees equal data and must cover the whole
// length to confirm equality.
byte[] arr = new byte[size];
byte[] arr2 = new byte[size];
int iterations = 80000;
// Each routine is called once untimed before its loop, so first-call costs such as JIT compilation
// stay out of the measurement.
HashComparers.FindFirstDifference(arr,arr2,arr.Length);
HashComparers.SpanEqualsLength(arr,arr2,arr.Length);
IoMeter val = IoMeter.StartNew();
string line1;
int num;
for (num = 0; num < iterations; num++)
{
HashComparers.FindFirstDifference(arr,arr2,arr.Length);
}
val.Stop();
// Ticks become milliseconds as ticks × 1000 / frequency. For example, 2,500,000 ticks at a
// frequency of 10,000,000 gives 250 ms for all 80,000 calls together.
line1 = $"{StringTable.Get(975)}{StringTable.Get(976)}{StringTable.Get(977)}{1000.0 * val.ElapsedTicks / Stopwatch.Frequency}";
results.Add(line1);
ErrorLogger.Logger.Info(line1);
Console.WriteLine(line1);
IoMeter val2 = IoMeter.StartNew();
string line2;
int num2;
for (num2 = 0; num2 < iterations; num2++)
{
HashComparers.SpanEqualsLength(arr,arr2,arr.Length);
}
val2.Stop();
line2 = $"{StringTable.Get(975)}{StringTable.Get(978)}{StringTable.Get(977)}{1000.0 * val2.ElapsedTicks / Stopwatch.Frequency}";
results.Add(line2);
ErrorLogger.Logger.Info(line2);
Console.WriteLine(line2);
arr = new byte[20];
arr2 = new byte[20];
HashComparers.Equals20Span(arr,arr2);
HashComparers.Equals16Span(arr,arr2);
HashComparers.SpanSequenceEqual(arr,arr2);
HashComparers.CompareBytes(arr,arr2,arr.Length);
// The small buffers are timed over 1,000,000 calls each instead of 80,000.
iterations = 1000000;
IoMeter val3 = IoMeter.StartNew();
string line3;
int num3;
for (num3 = 0; num3 < iterations; num3++)
{
HashComparers.Equals20Span(arr,arr2);
}
val3.Stop();
line3 = $"{StringTable.Get(975)}{StringTable.Get(979)}{StringTable.Get(977)}{1000.0 * val3.ElapsedTicks / Stopwatch.Frequency}";
results.Add(line3);
ErrorLogger.Logger.Info(line3);
Console.WriteLine(line3);
IoMeter val4 = IoMeter.StartNew();
string line4;
int num4;
for (num4 = 0; num4 < iterations; num4++)
{
HashComparers.SpanSequenceEqual(arr,arr2);
}
val4.Stop();
line4 = $"{StringTable.Get(975)}{StringTable.Get(978)}{StringTable.Get(977)}{1000.0 * val4.ElapsedTicks / Stopwatch.Frequency}";
results.Add(line4);
ErrorLogger.Logger.Info(line4);
Console.WriteLine(line4);
IoMeter val5 = IoMeter.StartNew();
string line5;
int num5;
for (num5 = 0; num5 < iterations; num5++)
{
HashComparers.CompareBytes(arr,arr2,20);
}
val5.Stop();
line5 = $"{StringTable.Get(975)}{StringTable.Get(980)}{StringTable.Get(981)}{1000.0 * val5.ElapsedTicks / Stopwatch.Frequency}";
results.Add(line5);
ErrorLogger.Logger.Info(line5);
Console.WriteLine(line5);
IoMeter val6 = IoMeter.StartNew();
string line6;
int num6;
for (num6 = 0; num6 < iterations; num6++)
{
HashComparers.FindFirstDifference(arr,arr2,20);
}
val6.Stop();
line6 = $"{StringTable.Get(975)}{StringTable.Get(976)}{StringTable.Get(981)}{1000.0 * val6.ElapsedTicks / Stopwatch.Frequency}";
results.Add(line6);
ErrorLogger.Logger.Info(line6);
Console.WriteLine(line6);
// The 32-byte buffers feed the vector, span and prefix routines, and each of these is again warmed
// up once before timing.
arr = new byte[32];
arr2 = new byte[32];
HashComparers.Equals32Vector(arr,arr2);
HashComparers.Equals32Span(arr,arr2);
HashComparers.SpanSequenceEqual(arr,arr2);
HashComparers.PrefixEquals(arr,arr2);
IoMeter val7 = IoMeter.StartNew();
string line7;
int num7;
for (num7 = 0; num7 < iterations; num7++)
{
HashComparers.Equals32Vector(arr,arr2);
}
val7.Stop();
line7 = $"{StringTable.Get(975)}{StringTable.Get(982)}{StringTable.Get(983)}{1000.0 * val7.ElapsedTicks / Stopwatch.Frequency}";
results.Add(line7);
ErrorLogger.Logger.Info(line7);
Console.WriteLine(line7);
IoMeter val8 = IoMeter.StartNew();
string line8;
int num8;
for (num8 = 0; num8 < iterations; num8++)
{
HashComparers.Equals32Span(arr,arr2);
}
val8.Stop();
line8 = $"{StringTable.Get(975)}{StringTable.Get(984)}{StringTable.Get(983)}{1000.0 * val8.ElapsedTicks / Stopwatch.Frequency}";
results.Add(line8);
ErrorLogger.Logger.Info(line8);
Console.WriteLine(line8);
IoMeter val9 = IoMeter.StartNew();
string msg;
int num9;
for (num9 = 0; num9 < iterations; num9++)
{
HashComparers.SpanSequenceEqual(arr,arr2);
}
val9.Stop();
msg = $"{StringTable.Get(975)}{StringTable.Get(978)}{StringTable.Get(983)}{1000.0 * val9.ElapsedTicks / Stopwatch.Frequency}";
results.Add(msg);
ErrorLogger.Logger.Info(msg);
Console.WriteLine(msg);
IoMeter val10 = IoMeter.StartNew();
string msg2;
int num10;
for (num10 = 0; num10 < iterations; num10++)
{
HashComparers.PrefixEquals(arr,arr2);
}
val10.Stop();
msg2 = $"{StringTable.Get(975)}{StringTable.Get(985)}{StringTable.Get(986)}{1000.0 * val10.ElapsedTicks / Stopwatch.Frequency}";
results.Add(msg2);
ErrorLogger.Logger.Info(msg2);
Console.WriteLine(msg2);
}
public static void RunChecksumBenchmark()
{
// The buffer is a zeroed 2,097,152-byte (2 MiB) array whose last two bytes hold the two delimiter
// bytes, so one delimiter sits at the very end of the scanned range.
byte[] array = new byte[2097152];
array[array.Length-2] = ChunkReader.Delimiter[0];
array[array.Length-1] = ChunkReader.Delimiter[1];
// This pass is timed with Stopwatch rather than IoMeter, and the returned count is appended after
// the time.
Stopwatch stopwatch = Stopwatch.StartNew();
long count = ChunkReader.CountDelimiters(array, array.Length, ChunkReader.Delimiter);
stopwatch.Stop();
string msg = $"{StringTable.Get(987)}{1000.0 * stopwatch.ElapsedTicks / Stopwatch.Frequency}{StringTable.Get(988)}{count})";
results.Add(msg);
ErrorLogger.Logger.Info(msg);
Console.WriteLine(msg);
}
/// <summary>
/// The list is static and shared by both methods, so lines keep accumulating across runs for the
/// life of the process.
/// </summary>
private static readonly List<string> results = new List<string>();
}
