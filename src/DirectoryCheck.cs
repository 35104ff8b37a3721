public static class DirectoryCheck
{
	/// <summary>
	/// Whether the node itself is a symbolic link node.
	/// </summary>
	/// <param name="item"></param>
	/// <returns></returns>
	public static bool IsSymlinkNode(this Category item)
	{
		// Type test only. Nodes below a link are not SymbolicLinkNode; use ContainsSymlink for
		// those.
		return item is SymbolicLinkNode;
	}
}
