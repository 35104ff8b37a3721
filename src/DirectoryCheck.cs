public static class DirectoryCheck
{
	/// <summary>
	/// 是否是符号链接节点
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
