using System.Diagnostics;
using System.Text;

public sealed class Statistics
{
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
   public Stopwatch clock = new Stopwatch();

   public long TotalBytes => Sent.Value + Received.Value + Stored.Value + Cached.Value;
   public long TotalIo => Writes.Value + Reads.Value;

   public static Statistics Add(Statistics arg0, Statistics arg1)
   {
      var result = new Statistics();
      result.Frames = IntMetric.Add(arg0.Frames, arg1.Frames);
      result.Lines = IntMetric.Add(arg0.Lines, arg1.Lines);
      result.Warnings = IntMetric.Add(arg0.Warnings, arg1.Warnings);
      result.Messages = IntMetric.Add(arg0.Messages, arg1.Messages);
      result.Calls = IntMetric.Add(arg0.Calls, arg1.Calls);
      result.Errors = IntMetric.Add(arg0.Errors, arg1.Errors);
      result.Skipped = IntMetric.Add(arg0.Skipped, arg1.Skipped);
      result.Dropped = IntMetric.Add(arg0.Dropped, arg1.Dropped);
      result.Reads = LongMetric.Add(arg0.Reads, arg1.Reads);
      result.Writes = LongMetric.Add(arg0.Writes, arg1.Writes);
      result.Sent = LongMetric.Add(arg0.Sent, arg1.Sent);
      result.Received = LongMetric.Add(arg0.Received, arg1.Received);
      result.Stored = LongMetric.Add(arg0.Stored, arg1.Stored);
      result.Cached = LongMetric.Add(arg0.Cached, arg1.Cached);
      return result;
   }

   public static Statistics Subtract(Statistics? arg0, Statistics? arg1)
   {
      arg0 ??= Empty;
      arg1 ??= Empty;
      var result = new Statistics();
      result.Frames = IntMetric.Subtract(arg0.Frames, arg1.Frames);
      result.Lines = IntMetric.Subtract(arg0.Lines, arg1.Lines);
      result.Warnings = IntMetric.Subtract(arg0.Warnings, arg1.Warnings);
      result.Messages = IntMetric.Subtract(arg0.Messages, arg1.Messages);
      result.Calls = IntMetric.Subtract(arg0.Calls, arg1.Calls);
      result.Errors = IntMetric.Subtract(arg0.Errors, arg1.Errors);
      result.Skipped = IntMetric.Subtract(arg0.Skipped, arg1.Skipped);
      result.Dropped = IntMetric.Subtract(arg0.Dropped, arg1.Dropped);
      result.Reads = LongMetric.Subtract(arg0.Reads, arg1.Reads);
      result.Writes = LongMetric.Subtract(arg0.Writes, arg1.Writes);
      result.Sent = LongMetric.Subtract(arg0.Sent, arg1.Sent);
      result.Received = LongMetric.Subtract(arg0.Received, arg1.Received);
      result.Stored = LongMetric.Subtract(arg0.Stored, arg1.Stored);
      result.Cached = LongMetric.Subtract(arg0.Cached, arg1.Cached);
      return result;
   }

   public override string ToString()
   {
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
         if (metric.Value != 0)
            StringBuilderExtensions.AppendFormatLine(builder, label, metric, null, null);
      }

      void AppendSize(string label, LongMetric metric)
      {
         if (metric.Value != 0L)
            StringBuilderExtensions.AppendFormatLine(builder, label, FileSizeFormatter.FormatByteSize(metric.Value), null, null);
      }
   }
}
