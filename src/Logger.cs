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
   private readonly EventWaitHandle ResumeEvent = new EventWaitHandle(true, EventResetMode.ManualReset);
   private bool CancelFlag;
   private Func<string>? OutMessageExpression;
   private string InMessageFormat = string.Empty;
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
         if (IsPaused)
         {
            ResumeEvent.WaitOne();
         }
         return CancelFlag;
      }
      set
      {
         CancelFlag = value; Resume();
      }
   }
   public void SetFormatWithLevel(string arg0, int arg1)
   {
      Reset(arg0); Level = arg1;
   }
   public void SetLevelAndRatio(double arg0)
   {
      Level = (int)arg0; Ratio = arg0;
   }
   public void SetFormatWithRatio(string arg0, double arg1, double arg2)
   {
      Reset(arg0);
      Level = (int)arg1;
      Ratio = arg2;
   }
   public void SetMessageFactory(Func<string> arg0)
   {
      lock (InMessageParameter.SyncRoot)
      {
         OutMessageExpression = arg0;
         CachedMessage = string.Empty;
      }
   }
   public void Reset(string arg0 = "")
   {
      lock (InMessageParameter.SyncRoot)
      {
         BlockList.Clear();
         CachedMessage = arg0;
         InMessageFormat = arg0;
         InMessageParameter[3] = InMessageParameter[0] = InMessageParameter[1] = InMessageParameter[2] = null!;
         OutMessageExpression = null;
      }
   }
   public void SetFormatWithArgs(string arg0, object? arg1, object? arg2, object? arg3 = null, object? arg4 = null)
   {
      lock (InMessageParameter.SyncRoot)
      {
         BlockList.Clear();
         CachedMessage = string.Empty;
         InMessageFormat = arg0;
         InMessageParameter[3] = arg4;
         InMessageParameter[0] = arg1;
         InMessageParameter[1] = arg2;
         InMessageParameter[2] = arg3;
      }
   }
   /// <summary>ブロック用メッセージ文字列を設定する。
   /// </summary>
   public void AddMessage(string arg0)
   {
      var InKey = Environment.CurrentManagedThreadId;
      var specificBlock = BlockList.GetOrAdd(InKey, c => new ThreadBuffer(c));
      specificBlock.SetMessage(arg0);
   }
   /// <summary>
   /// ブロック用メッセージ文字列を設定する。１番目は文字列書式（ブランクもしくはnullの場合は表示されない）、２番目以降は表示変数
   /// </summary>
   public void AddFormatted(string arg0, object? arg1, object? arg2 = null, object? arg3 = null, object? arg4 = null)
   {
      var InKey = Environment.CurrentManagedThreadId;
      var specificBlock = BlockList.GetOrAdd(InKey, c => new ThreadBuffer(c));
      specificBlock.SetFormat(arg0, arg1, arg2, arg3, arg4);
   }
   /// <summary>
   /// ブロック用メッセージ文字列を設定する。文字列は関数内で評価される
   /// </summary>
   public void AddMessageFactory(Func<string> arg0)
   {
      var InKey = Environment.CurrentManagedThreadId;
      var specificBlock = BlockList.GetOrAdd(InKey, c => new ThreadBuffer(c));
      specificBlock.SetMessageFactory(arg0);
   }
   /// <summary>ブロック割合を設定する</summary>
   public void SetThreadPercent(int arg0)
   {
      if (arg0 < 0 || arg0 > 100)
         ErrorLogger.LogMessage($"{StringTable.Get(1067)}{arg0}{StringTable.Get(1068)}" + Environment.StackTrace);

      var InKey = Environment.CurrentManagedThreadId;
      if (BlockList.TryGetValue(InKey, out var specificBlock))
         specificBlock.Percent = arg0;
   }
   public void ResetThread()
   {
      var InKey = Environment.CurrentManagedThreadId;
      if (BlockList.TryGetValue(InKey, out var specificBlock))
      {
         specificBlock.SetMessage(string.Empty);
         specificBlock.Percent = 0;
      }
   }
   public void ClearThreads() => BlockList.Clear();
   public string BuildMessage()
   {
      PrevMessageBuilder.Clear();
      List<ThreadBuffer> InShow = GetActiveBuffers();
      if (InShow.Count == 0)
      {
         var InMessage = CachedMessage;
         if (!StringUtil.IsEmpty(InMessage))
            return InMessage;
         lock (InMessageParameter.SyncRoot)
            InMessage =
             OutMessageExpression != null
               ? CachedMessage = OutMessageExpression()
               : CachedMessage = string.Format(CultureInfo.CurrentCulture, InMessageFormat, InMessageParameter);
         return InMessage;
      }
      else
      {
         foreach (var specificBlock in InShow)
         {
            var InMessageLength = PrevMessageBuilder.Length;
            specificBlock.AppendTo(PrevMessageBuilder);
            if (PrevMessageBuilder.Length <= InMessageLength)
               continue;
            PrevMessageBuilder.AppendLine();
            var IntBlockMax = Math.Min(specificBlock.Percent, 100);
            if (IntBlockMax > 0)
            {
               {
                  var withBlock = PrevMessageBuilder;
                  withBlock.AppendFormat(StringTable.Get(1069), IntBlockMax);
                  char InMark = '■';
                  withBlock.Append(InMark, IntBlockMax / 2);
                  char InNone = '□';
                  withBlock.Append(InNone, 50 - IntBlockMax / 2);
                  withBlock.AppendLine(string.Empty);
               }
            }
            PrevMessageBuilder.AppendLine();
         }
         return PrevMessageBuilder.ToString();
      }
   }
   public List<ThreadBuffer> GetActiveBuffers()
   {
      BlockShowList.Clear();
      foreach (var kv in BlockList.Where(static arg0 => arg0.Value.HasContent))
         BlockShowList.Add(kv.Value);
      return BlockShowList;
   }
}
#endregion
