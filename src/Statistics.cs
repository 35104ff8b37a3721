/*
 * Keeps a fixed set of int and long counters for an operation and combines snapshots of them. Add
 * and Subtract each build a new instance counter by counter, which gives a total across runs or
 * the change between two snapshots. The result gets its own fresh Stopwatch rather than either
 * input's. ToString lists only the counters that are non-zero and formats the byte-sized ones
 * through a size formatter.
 */
using System.Diagnostics;
using System.Text;

public sealed class Statistics
{
   /// <summary>
   /// An all-zero instance that Subtract uses in place of a null argument.
   /// </summary>
   private static readonly Statistics Empty = new Statistics();
   public IntMetric Frames { get; private set; } = new IntMetric();
   public IntMetric Lines { get; private set; } = new IntMetric();
   public IntMetric Calls { get; private set; } = new IntMetric();
   public IntMetric Errors { get; private set; } = new IntMetric();
   public IntMetric Warnings { get; private set; } = new IntMetric();
   public IntMetric Messages { get; private set; } = new IntMetric();
   public IntMetric Skipped { get; private set; } = new IntMetric();
   public IntMetric Dropped { get; private set; } = new IntMetric();
   public LongMetric Reads { get; private set; } = new LongMetric();
   public LongMetric Writes { get; private set; } = new LongMetric();
   public LongMetric Sent { get; private set; } = new LongMetric();
   public LongMetric Received { get; private set; } = new LongMetric();
   public LongMetric Stored { get; private set; } = new LongMetric();
   public LongMetric Cached { get; private set; } = new LongMetric();
   /// <summary>
   /// Created but not started. Add and Subtract do not copy it.
   /// </summary>
   public Stopwatch clock = new Stopwatch();

   /// <summary>
   /// The sum of the four byte counters. Reads and Writes are kept apart in TotalIo.
   /// </summary>
   public long TotalBytes => Sent.Value + Received.Value + Stored.Value + Cached.Value;
   public long TotalIo => Writes.Value + Reads.Value;

   /// <summary>
   /// Both arguments must be non-null, unlike in Subtract. Each counter of the result comes from
   /// the metric type's Add applied to the pair.
   /// </summary>
   public static Statistics Add(Statistics left, Statistics right)
   {
      var result = new Statistics();
      result.Frames = IntMetric.Add(left.Frames, right.Frames);
      result.Lines = IntMetric.Add(left.Lines, right.Lines);
      result.Warnings = IntMetric.Add(left.Warnings, right.Warnings);
      result.Messages = IntMetric.Add(left.Messages, right.Messages);
      result.Calls = IntMetric.Add(left.Calls, right.Calls);
      result.Errors = IntMetric.Add(left.Errors, right.Errors);
      result.Skipped = IntMetric.Add(left.Skipped, right.Skipped);
      result.Dropped = IntMetric.Add(left.Dropped, right.Dropped);
      result.Reads = LongMetric.Add(left.Reads, right.Reads);
      result.Writes = LongMetric.Add(left.Writes, right.Writes);
      result.Sent = LongMetric.Add(left.Sent, right.Sent);
      result.Received = LongMetric.Add(left.Received, right.Received);
      result.Stored = LongMetric.Add(left.Stored, right.Stored);
      result.Cached = LongMetric.Add(left.Cached, right.Cached);
      return result;
   }

   public static Statistics Subtract(Statistics? left, Statistics? right)
   {
      // A null side is replaced by the shared zero instance, so a snapshot can be compared with
      // one that doesn't exist yet.
      left ??= Empty;
      right ??= Empty;
      var result = new Statistics();
      result.Frames = IntMetric.Subtract(left.Frames, right.Frames);
      result.Lines = IntMetric.Subtract(left.Lines, right.Lines);
      result.Warnings = IntMetric.Subtract(left.Warnings, right.Warnings);
      result.Messages = IntMetric.Subtract(left.Messages, right.Messages);
      result.Calls = IntMetric.Subtract(left.Calls, right.Calls);
      result.Errors = IntMetric.Subtract(left.Errors, right.Errors);
      result.Skipped = IntMetric.Subtract(left.Skipped, right.Skipped);
      result.Dropped = IntMetric.Subtract(left.Dropped, right.Dropped);
      result.Reads = LongMetric.Subtract(left.Reads, right.Reads);
      result.Writes = LongMetric.Subtract(left.Writes, right.Writes);
      result.Sent = LongMetric.Subtract(left.Sent, right.Sent);
      result.Received = LongMetric.Subtract(left.Received, right.Received);
      result.Stored = LongMetric.Subtract(left.Stored, right.Stored);
      result.Cached = LongMetric.Subtract(left.Cached, right.Cached);
      return result;
   }

   public override string ToString()
   {
      // Reads and Writes get no line in this text.
      var builder = new StringBuilder();
      AppendCount(Labels.Frames, Frames);
      AppendCount(Labels.Lines, Lines);
      AppendCount(Labels.Calls, Calls);
      AppendCount(Labels.Errors, Errors);
      AppendCount(Labels.Warnings, Warnings);
      AppendCount(Labels.Messages, Messages);
      AppendCount(Labels.Skipped, Skipped);
      AppendCount(Labels.Dropped, Dropped);
      AppendSize(Labels.Sent, Sent);
      AppendSize(Labels.Received, Received);
      AppendSize(Labels.Stored, Stored);
      AppendSize(Labels.Cached, Cached);
      return builder.ToString();

      void AppendCount(string label, IntMetric metric)
      {
         // Zero counters are skipped, so a fresh Statistics gives an empty string.
         if (metric.Value != 0)
            StringBuilderExtensions.AppendFormatLine(builder, label, metric, null, null);
      }

      void AppendSize(string label, LongMetric metric)
      {
         // The byte count is turned into size text before it is written under its label.
         if (metric.Value != 0L)
            StringBuilderExtensions.AppendFormatLine(builder, label, FileSizeFormatter.FormatByteSize(metric.Value), null, null);
      }
   }
}
