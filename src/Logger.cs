/*
 * Tracks the progress of a long operation and builds a status text from it. A shared message comes
 * from a fixed string, a format with up to four arguments, or a factory, and it is cached until
 * one of these changes. Worker threads can register their own ThreadBuffer entries, keyed by
 * managed thread id. While any entry has content, these entries replace the shared message, and
 * each can carry a 50-square bar. Pause, Resume and CancelRequested share one manual-reset event,
 * so a worker that polls the cancel flag blocks while paused.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

#region Logger
/// <summary>検索の進捗状態を示すクラス
/// ブロック表示用の割合は、論理的には最大100なので、それを超えたら100に切り落とす設定である。
/// </summary>
public sealed class Logger : IDisposable
{
   /// <summary>
   /// Starts signalled, so CancelRequested doesn't block until Pause resets it. Resume and the
   /// CancelRequested setter signal it again, which releases every waiting thread at once.
   /// </summary>
   private readonly EventWaitHandle ResumeEvent = new EventWaitHandle(true, EventResetMode.ManualReset);
   private bool CancelFlag;
   private Func<string>? OutMessageExpression;
   private string InMessageFormat = string.Empty;
   /// <summary>
   /// Holds the arguments for InMessageFormat. Its SyncRoot is also the lock that every method
   /// changing the shared message state takes.
   /// </summary>
   private readonly object?[] InMessageParameter = new object?[4];
   public ScanStatistics? Sink { get; set; }
   public Statistics? Stats { get; set; }
   public bool Enabled { get; set; } = true;
   public int Level { get; set; }
   public double Ratio { get; set; } = -1;
   public long TotalWork { get; set; } = 2;
   public LongMetric WorkDone { get; private set; } = new LongMetric();
   public float WorkStartMilliseconds { get; set; }
   public bool AutoFlush { get; set; } = true;
   public bool Silent { get; set; }
   /// <summary>
   /// The last shared message built or set. BuildMessage returns a non-empty value as it is,
   /// without evaluating the format or factory again.
   /// </summary>
   private string CachedMessage = string.Empty;
   private readonly StringBuilder PrevMessageBuilder = new StringBuilder();
   /// <summary>ブロック代入用のスレッドごとProgress配列。</summary>
   private readonly ConcurrentDictionary<int, ThreadBuffer> BlockList = new ConcurrentDictionary<int, ThreadBuffer>();
   /// <summary>表示用specificBlock配列</summary>
   private readonly List<ThreadBuffer> BlockShowList = new List<ThreadBuffer>();
   public Stopwatch Clock = Stopwatch.StartNew();
   private bool PausedFlag;
   public event Action? Paused;
   public event Action? Resumed;

   public void Dispose()
   {
      ResumeEvent.Dispose();
   }
   public void Pause()
   {
      // Once cancellation is requested, pausing is ignored, so a worker that checks
      // CancelRequested is never parked on the event after a cancel.
      if (CancelFlag)
         return;
      ResumeEvent.Reset();
      IsPaused = true;
      Paused?.Invoke();
   }
   public bool IsPaused
   {
      get => PausedFlag;
      private set
      {
         PausedFlag = value;
      }
   }
   public void Resume()
   {
      // Does nothing unless paused, so repeated calls raise Resumed only once per pause.
      if (IsPaused)
      {
         IsPaused = false;
         ResumeEvent.Set();
         Resumed?.Invoke();
      }
   }
   public bool CancelRequested
   {
      get
      {
         // While paused, the getter waits until Resume or a cancel request signals the event,
         // which makes each cancellation poll a pause point for the worker.
         if (IsPaused)
         {
            ResumeEvent.WaitOne();
         }
         return CancelFlag;
      }
      set
      {
         // Resume runs after the flag is stored, so a paused worker wakes up and reads the new
         // value, whether it is true or false.
         CancelFlag = value; Resume();
      }
   }
   public void SetFormatWithLevel(string format, int level)
   {
      Reset(format); Level = level;
   }
   public void SetLevelAndRatio(double ratio)
   {
      // Level takes the ratio truncated toward zero: 2.7 gives Level 2 and Ratio 2.7.
      Level = (int)ratio; Ratio = ratio;
   }
   public void SetFormatWithRatio(string format, double level, double ratio)
   {
      Reset(format);
      Level = (int)level;
      Ratio = ratio;
   }
   public void SetMessageFactory(Func<string> factory)
   {
      lock (InMessageParameter.SyncRoot)
      {
         OutMessageExpression = factory;
         // Clearing the cache makes the next BuildMessage call the new factory.
         CachedMessage = string.Empty;
      }
   }
   public void Reset(string format = "")
   {
      lock (InMessageParameter.SyncRoot)
      {
         BlockList.Clear();
         // The format is cached directly, so BuildMessage shows a non-empty format literally and
         // never passes it to string.Format. All per-thread entries are dropped as well.
         CachedMessage = format;
         InMessageFormat = format;
         InMessageParameter[3] = InMessageParameter[0] = InMessageParameter[1] = InMessageParameter[2] = null!;
         OutMessageExpression = null;
      }
   }
   public void SetFormatWithArgs(string format, object? first, object? second, object? third = null, object? fourth = null)
   {
      lock (InMessageParameter.SyncRoot)
      {
         BlockList.Clear();
         // The empty cache makes BuildMessage format InMessageFormat with these arguments on its
         // next call.
         CachedMessage = string.Empty;
         InMessageFormat = format;
         InMessageParameter[3] = fourth;
         InMessageParameter[0] = first;
         InMessageParameter[1] = second;
         InMessageParameter[2] = third;
      }
   }
   /// <summary>ブロック用メッセージ文字列を設定する。
   /// </summary>
   public void AddMessage(string message)
   {
      // Each managed thread gets one buffer, created on first use. It stays in the dictionary
      // until ClearThreads, Reset or SetFormatWithArgs clears the dictionary.
      var threadId = Environment.CurrentManagedThreadId;
      var buffer = BlockList.GetOrAdd(threadId, c => new ThreadBuffer(c));
      buffer.SetMessage(message);
   }
   /// <summary>
   /// ブロック用メッセージ文字列を設定する。１番目は文字列書式（ブランクもしくはnullの場合は表示されない）、２番目以降は表示変数
   /// </summary>
   public void AddFormatted(string format, object? first, object? second = null, object? third = null, object? fourth = null)
   {
      var threadId = Environment.CurrentManagedThreadId;
      var buffer = BlockList.GetOrAdd(threadId, c => new ThreadBuffer(c));
      buffer.SetFormat(format, first, second, third, fourth);
   }
   /// <summary>
   /// ブロック用メッセージ文字列を設定する。文字列は関数内で評価される
   /// </summary>
   public void AddMessageFactory(Func<string> factory)
   {
      var threadId = Environment.CurrentManagedThreadId;
      var buffer = BlockList.GetOrAdd(threadId, c => new ThreadBuffer(c));
      buffer.SetMessageFactory(factory);
   }
   /// <summary>ブロック割合を設定する</summary>
   public void SetThreadPercent(int percent)
   {
      // An out-of-range value is logged with the current stack trace but still stored.
      // BuildMessage clamps it to 100 and draws no bar for zero or below.
      if (percent < 0 || percent > 100)
         ErrorLogger.LogMessage($"{StringTable.Get(1067)}{percent}{StringTable.Get(1068)}" + Environment.StackTrace);

      var threadId = Environment.CurrentManagedThreadId;
      // Only a thread that has already added a message has a buffer; otherwise the value is
      // dropped.
      if (BlockList.TryGetValue(threadId, out var buffer))
         buffer.Percent = percent;
   }
   public void ResetThread()
   {
      var threadId = Environment.CurrentManagedThreadId;
      if (BlockList.TryGetValue(threadId, out var buffer))
      {
         // An empty message with no factory makes HasContent false, so the entry stays in the
         // dictionary but drops out of the output.
         buffer.SetMessage(string.Empty);
         buffer.Percent = 0;
      }
   }
   public void ClearThreads() => BlockList.Clear();
   public string BuildMessage()
   {
      PrevMessageBuilder.Clear();
      List<ThreadBuffer> activeBuffers = GetActiveBuffers();
      if (activeBuffers.Count == 0)
      {
         // A cached non-empty message is returned without taking the lock.
         var message = CachedMessage;
         if (!StringUtil.IsEmpty(message))
            return message;
         // With an empty cache, the factory takes precedence over the format. The result is
         // cached, but an empty result is rebuilt on every call.
         lock (InMessageParameter.SyncRoot)
            message =
             OutMessageExpression != null
               ? CachedMessage = OutMessageExpression()
               : CachedMessage = string.Format(CultureInfo.CurrentCulture, InMessageFormat, InMessageParameter);
         return message;
      }
      else
      {
         foreach (var buffer in activeBuffers)
         {
            var lengthBefore = PrevMessageBuilder.Length;
            buffer.AppendTo(PrevMessageBuilder);
            // A buffer that appended nothing gets no bar and no spacing.
            if (PrevMessageBuilder.Length <= lengthBefore)
               continue;
            PrevMessageBuilder.AppendLine();
            // For example, 37 gives 18 filled and 32 empty squares, and 150 is clamped to 100,
            // which gives 50 filled. Zero or a negative value, including the -1 that SetFormat
            // stores, draws no bar.
            var percent = Math.Min(buffer.Percent, 100);
            if (percent > 0)
            {
               PrevMessageBuilder.AppendFormat(StringTable.Get(1069), percent);
               char filled = '■';
               PrevMessageBuilder.Append(filled, percent / 2);
               char empty = '□';
               PrevMessageBuilder.Append(empty, 50 - percent / 2);
               PrevMessageBuilder.AppendLine(string.Empty);
            }
            // A blank line separates consecutive thread entries.
            PrevMessageBuilder.AppendLine();
         }
         return PrevMessageBuilder.ToString();
      }
   }
   public List<ThreadBuffer> GetActiveBuffers()
   {
      // The same list instance is cleared and refilled on every call, so a list returned earlier
      // changes when this runs again.
      BlockShowList.Clear();
      foreach (var kv in BlockList.Where(static pair => pair.Value.HasContent))
         BlockShowList.Add(kv.Value);
      return BlockShowList;
   }
}
#endregion
