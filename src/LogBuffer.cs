using System.Collections.Generic;

/// <summary>
/// The log messages of the current run, shown by the log window.
/// </summary>
internal sealed class LogBuffer
{
    private readonly List<LogEntry2> messages = new List<LogEntry2>();

    public int Count => messages.Count;

    public void Add(LogEntry2 entry)
    {
        messages.Add(entry);
    }

    public IEnumerable<LogEntry2> EventMessages()
    {
        return messages;
    }
}
