/*
 * Holds one thread's status entry: a plain message, a format with up to four arguments, or a
 * factory, plus a percent for the bar. Each setter replaces the whole message state under the
 * instance lock, and AppendTo renders it under the same lock, so a reader never sees a
 * half-written entry. Percent is read and written outside that lock.
 */
using System;
using System.Globalization;
using System.Text;

public sealed class ThreadBuffer
{
   private readonly int BlockThreadId;
   private readonly object SyncRoot = new object();
   public ThreadBuffer(int id)
   {
      BlockThreadId = id;
   }
   public int ThreadId => BlockThreadId;
   /// <summary>ブロック割合を設定する
   /// </summary>
   public int Percent
   {
      get => BlockPercent;
      set => BlockPercent = value;
   }
   /// <summary>
   /// True when the message has text or a factory is set; Logger uses it to pick which entries to
   /// show.
   /// </summary>
   public bool HasContent => StringUtil.HasText(BlockMessageFormat) || BlockMessageExpression is object;
   /// <summary>ブロック用メッセージ文字列を設定する。文字列は関数内で評価される
   /// </summary>
   public void SetMessageFactory(Func<string> factory)
   {
      lock (SyncRoot)
      {
         BlockMessageFormat = string.Empty;
         BlockMessageParameter = Array.Empty<object?>();
         BlockMessageExpression = factory;
      }
   }
   /// <summary>
   /// ブロック用メッセージ文字列を設定する
   /// </summary>
   public void SetMessage(string message)
   {
      lock (SyncRoot)
      {
         BlockMessageFormat = message;
         BlockMessageParameter = Array.Empty<object?>();
         BlockMessageExpression = null;
      }
   }
   /// <summary>ブロック用メッセージ文字列を設定する。１番目は文字列書式（ブランクもしくはnullの場合は表示されない）、２番目以降は表示変数
   /// </summary>
   public void SetFormat(string format, object? first, object? second, object? third, object? fourth)
   {
      // Resets the bar to -1, so Logger draws none until a new percent is set.
      Percent = -1;
      lock (SyncRoot)
      {
         BlockMessageFormat = format;
         BlockMessageExpression = null;
         // The empty array left by the other setters is swapped for the reusable four-slot
         // storage, so repeated format calls allocate nothing.
         if (BlockMessageParameter.Length < 4)
            BlockMessageParameter = BlockMessageStorage;
         BlockMessageParameter[3] = fourth;
         BlockMessageParameter[0] = first;
         BlockMessageParameter[1] = second;
         BlockMessageParameter[2] = third;
      }
   }
   public StringBuilder AppendTo(StringBuilder builder)
   {
      lock (SyncRoot)
      {
         try
         {
            if (BlockMessageExpression is null)
            {
               // Text with no placeholder, or with no arguments, is appended as it is with a line
               // break; formatted text gets no line break.
               if (BlockMessageParameter.Length > 0 && BlockMessageFormat.Contains('{'))
               {
                  builder.AppendFormat(CultureInfo.CurrentCulture, BlockMessageFormat, BlockMessageParameter);
               }
               else
               {
                  builder.AppendLine(BlockMessageFormat);
               }
            }
            else
            {
               // Factory output is appended raw, without a line break.
               builder.Append(BlockMessageExpression());
            }
         }
         catch (Exception e)
         {
            // When formatting fails or the factory throws, the raw format text is appended and the
            // exception is logged rather than rethrown.
            builder.Append(BlockMessageFormat);
            if (StringUtil.HasText(BlockMessageFormat))
               ErrorLogger.LogException(e, StringTable.Get(1070) + BlockMessageFormat);
            else
               ErrorLogger.LogException(e, StringTable.Get(1071));
         }
      }
      return builder;
   }
   public override string ToString() => AppendTo(new StringBuilder()).ToString();
   /// <summary>
   /// Stays at -1 until a percent is set; Logger draws a bar only for values above zero.
   /// </summary>
   private int BlockPercent = -1;
   private string BlockMessageFormat = string.Empty;
   private Func<string>? BlockMessageExpression;
   private object?[] BlockMessageParameter = Array.Empty<object?>();
   /// <summary>
   /// Backing array that SetFormat reuses for its arguments.
   /// </summary>
   private readonly object?[] BlockMessageStorage = new object?[4];
}
