/// <summary>
/// 符号链接
/// </summary>
public sealed class SymbolicLinkNode : Category
{
	private readonly Category m_Target;

	public Category SymlinkTarget => m_Target;

	/// <summary>
	/// Category.ResolvedTarget rebuilds each node below this link under this target, so GetRealRoot
	/// and volume properties come from the target's root.
	/// </summary>
	public override Category ResolvedTarget => SymlinkTarget;

	public override bool ContainsSymlink => true;

	public override bool IsSymlink => true;

	public SymbolicLinkNode(string name, Category parent, Category symlinkTarget) : base(name, parent)
	{
		m_Target = symlinkTarget;
	}
}
