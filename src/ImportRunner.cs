using System;

/// <summary>
/// Reads a saved result list into the owner's grid. Run on the UI thread through BeginInvoke.
/// </summary>
internal sealed class ImportRunner
{
    public MainForm Owner { get; set; }

    public string FileName { get; set; }

    public void RunImport()
    {
        throw new NotImplementedException("Save and open lists, export");
    }
}
