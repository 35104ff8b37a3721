using System;

/// <summary>
/// One message of the log window: its level, the time it was made and its text.
/// </summary>
internal sealed class LogEntry2
{
    public LogEntry2(ProcessStep displayLevel, string message)
    {
        DisplayLevel = displayLevel;
        Message = message;
        EventTime = DateTime.Now;
    }

    public ProcessStep DisplayLevel { get; }

    public DateTime EventTime { get; }

    public string Message { get; }

    public override string ToString()
    {
        return Message;
    }
}
