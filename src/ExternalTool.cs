/// <summary>
/// An external program from the Tools menu: its name, the program path, the argument line and its
/// kind.
/// </summary>
internal sealed class ExternalTool
{
    public ExternalTool(string name, string path, string arguments, ToolKind kind)
    {
        Name = name;
        Path = path;
        Arguments = arguments;
        Kind = kind;
    }

    public string Name { get; set; }

    public string Path { get; set; }

    public string Arguments { get; set; }

    public ToolKind Kind { get; set; }
}
