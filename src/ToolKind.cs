/// <summary>
/// Kind of an external tool, stored by name in the tools file. A name that does not parse reads
/// as Program.
/// </summary>
public enum ToolKind
{
    Program
}
