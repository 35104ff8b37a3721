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
   public bool HasContent => StringUtil.HasText(BlockMessageFormat) || BlockMessageExpression is object;
   /// <summary>ブロック用メッセージ文字列を設定する。文字列は関数内で評価される
   /// </summary>
   public void SetMessageFactory(Func<string> arg0)
   {
      lock (SyncRoot)
      {
         BlockMessageFormat = string.Empty;
         BlockMessageParameter = Array.Empty<object?>();
         BlockMessageExpression = arg0;
      }
   }
   /// <summary>
   /// ブロック用メッセージ文字列を設定する
   /// </summary>
   public void SetMessage(string arg0)
   {
      lock (SyncRoot)
      {
         BlockMessageFormat = arg0;
         BlockMessageParameter = Array.Empty<object?>();
         BlockMessageExpression = null;
      }
   }
   /// <summary>ブロック用メッセージ文字列を設定する。１番目は文字列書式（ブランクもしくはnullの場合は表示されない）、２番目以降は表示変数
   /// </summary>
   public void SetFormat(string arg0, object? arg1, object? arg2, object? arg3, object? arg4)
   {
      Percent = -1;
      lock (SyncRoot)
      {
         BlockMessageFormat = arg0;
         BlockMessageExpression = null;
         if (BlockMessageParameter.Length < 4)
            BlockMessageParameter = BlockMessageStorage;
         BlockMessageParameter[3] = arg4;
         BlockMessageParameter[0] = arg1;
         BlockMessageParameter[1] = arg2;
         BlockMessageParameter[2] = arg3;
      }
   }
   public StringBuilder AppendTo(StringBuilder arg0)
   {
      lock (SyncRoot)
      {
         try
         {
            if (BlockMessageExpression is null)
            {
               if (BlockMessageParameter.Length > 0 && BlockMessageFormat.Contains('{'))
               {
                  arg0.AppendFormat(CultureInfo.CurrentCulture, BlockMessageFormat, BlockMessageParameter);
               }
               else
               {
                  arg0.AppendLine(BlockMessageFormat);
               }
            }
            else
            {
               arg0.Append(BlockMessageExpression());
            }
         }
         catch (Exception e)
         {
            arg0.Append(BlockMessageFormat);
            if (StringUtil.HasText(BlockMessageFormat))
               ErrorLogger.LogException(e, StringTable.Get(1070) + BlockMessageFormat);
            else
               ErrorLogger.LogException(e, StringTable.Get(1071));
         }
      }
      return arg0;
   }
   public override string ToString() => AppendTo(new StringBuilder()).ToString();
   private int BlockPercent = -1;
   private string BlockMessageFormat = string.Empty;
   private Func<string>? BlockMessageExpression;
   private object?[] BlockMessageParameter = Array.Empty<object?>();
   private readonly object?[] BlockMessageStorage = new object?[4];
}
