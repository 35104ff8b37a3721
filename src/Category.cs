using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// 路径文件类<br/>
/// <para> 每个节点只保存自己的名称和父节点, 完整路径按需拼接<br/>
///        等效性判断为了效率只按照string逐级进行判断<br/>
/// </para>
/// </summary>
public class Category : IEquatable<Category>, IComparable<Category>
{
	/// <summary>
	/// Shared empty parentless node. IsEmpty is true for it, so MatchesWith treats it as equal to a
	/// null or blank path.
	/// </summary>
	public static readonly Category Root = new Category(string.Empty, null);

	private static bool m_EnableStringReuse = true;

	/// <summary>
	/// Process-wide pool used by Intern. It only grows until ClearInternCache is called.
	/// </summary>
	private static ConcurrentDictionary<string, string> s_StringDicts = new ConcurrentDictionary<string, string>();

	private readonly Category m_Parent;

	private readonly string   m_Value;

	/// <summary>
	/// 是否启用字符串复用
	/// </summary>
	public static bool InternStrings
	{
		get => m_EnableStringReuse;
		set => m_EnableStringReuse = value;
	}

	public Category Parent => m_Parent;

	public string Name => m_Value;

	/// <summary>
	/// 全路径 完整字符串长度
	/// </summary>
	public int PathLength => GetFullLength();

	/// <summary>
	/// 文件层级数
	/// </summary>
	public int Depth => GetLevelCount();

	/// <summary>
	/// Inherited down the parent chain, so every node below a SymbolicLinkNode reports true.
	/// </summary>
	public virtual bool ContainsSymlink => m_Parent?.ContainsSymlink ?? false;

	/// <summary>
	/// Asks the parent, so a node inherits the directory flag of the nearest ancestor that
	/// overrides it.
	/// </summary>
	public virtual bool IsDirectory => m_Parent?.IsDirectory ?? false;

	public virtual bool IsSymlink => false;

	public virtual Category ResolvedTarget
	{
		get
		{
			// Rebuilds the chain above this node with each link swapped for its target. New nodes
			// are allocated on every call.
			if (ContainsSymlink)
			{
				// 如果路径中含有符号链接，递归获取符号链接的目标
				return new Category(m_Value, m_Parent?.ResolvedTarget);
			}

			// 如果不含符号链接，返回当前文件
			return this;
		}
	}

	/// <summary>
	/// The volume properties below are answered by the chain's root. A parentless node that does
	/// not override them gives neutral defaults.
	/// </summary>
	public virtual string VolumeLabel => m_Parent is null ? string.Empty : GetRealRoot().VolumeLabel;

	public virtual DriveType DriveKind => m_Parent is null ? DriveType.Unknown : GetRealRoot().DriveKind;

	public virtual string FileSystem => m_Parent is null ? string.Empty : GetRealRoot().FileSystem;

	public virtual bool IsReady
	{
		get => m_Parent is not null && GetRealRoot().IsReady;
		set
		{
			if (m_Parent is not null)
			{
				GetRealRoot().IsReady = value;
			}
		}
	}

	public virtual uint MaxFileNameLength => m_Parent is null ? 0x1000u : GetRealRoot().MaxFileNameLength;

	public virtual FileAttributeHelper.AccessFlags Attributes => m_Parent is null ? default : GetRealRoot().Attributes;

	/// <summary>
	/// The cluster size of the volume; a parentless node that does not override it gives the common 4096.
	/// </summary>
	public virtual uint ClusterSize => m_Parent is null ? 4096u : GetRealRoot().ClusterSize;

	/// <summary>
	/// Shared empty parentless node, the same as <see cref="Root" />.
	/// </summary>
	public static Category Empty => Root;

	/// <summary>
	/// The key of the volume the node is on: the name of its top node.
	/// </summary>
	public string Key => GetTopAncestor().Name;

	/// <summary>
	/// True below a symbolic link or below a "{braced}" link root.
	/// </summary>
	public bool IsLink => ContainsSymlink || ArchiveEntry.IsBracedName(GetTopAncestor().Name);

	/// <summary>
	/// The node the symbolic link above this node points to, or null when there is none.
	/// </summary>
	public Category LinkedPath => ContainsSymlink ? ResolvedTarget : null;

	/// <summary>
	/// True when one of the two folders is the other or lies below it.
	/// </summary>
	public static bool IsRelated(Category first, Category second)
	{
		return first is not null && second is not null && (first.SubPathEquals(second) || second.SubPathEquals(first));
	}

	public Category GetChild(string name)
	{
		return Child(name);
	}

	public string DescribeFlags()
	{
		var builder = StringBuilderPool.Shared.Rent();
		DriveInfoFormatter.AppendSystemFeatures(Attributes, builder);
		var str = builder.ToString();
		StringBuilderPool.Shared.Return(builder);
		return str;
	}

	public Category(string name, Category parent)
	{
		m_Parent = parent;
		// Null names are stored as empty, so m_Value is never null.
		m_Value  = Intern(name ?? string.Empty);
	}

	/// <summary>
	/// Returns a pooled builder; the caller must hand it back to StringBuilderPool.
	/// </summary>
	protected StringBuilder BuildFullPath()
	{
		if (m_Parent is null)
		{
			// 根节点没有父节点，直接从自己的名称开始
			var builder = StringBuilderPool.Shared.Rent().Append(m_Value);
			// A directory root gets a trailing '/' unless its name already ends with the volume
			// suffix.
			if (IsDirectory && !m_Value.EndsWith(NativePath.VolumeSuffix))
			{
				// 目录路径需要在末尾添加一个AltDirectorySeparatorChar
				builder.Append(Path.AltDirectorySeparatorChar);
			}

			return builder;
		}
		else
		{
			var builder    = m_Parent.BuildFullPath();
			var lastChar   = builder.Length > 0 ? builder[^1] : '\0';
			// Adds no separator after a root that already ends in '\', '/' or '>'. This keeps
			// "C:\" + "x" as "C:\x" rather than "C:\\x".
			if (lastChar != Path.DirectorySeparatorChar && lastChar != Path.AltDirectorySeparatorChar && lastChar != '>')
			{
				builder.Append(Path.DirectorySeparatorChar);
			}

			builder.Append(m_Value);
			return builder;
		}
	}

	public Category Child(string path)
	{
		// A null or empty name yields this node itself, not a new child.
		if (StringUtil.IsNullOrEmpty(path))
		{
			return this;
		}

		return new Category(path, this);
	}

	public Category GetTopAncestor()
	{
		var target = this;
		while (target.m_Parent is not null)
		{
			target = target.m_Parent;
		}

		return target;
	}

	public Category GetRealRoot()
	{
		var target = this;
		while (target.m_Parent is not null)
		{
			// Leaves the loop at the first symlink and continues from the resolved target's chain.
			if (target.IsSymlink)
			{
				// 递归获取符号链接的目标
				return ResolvedTarget.GetRealRoot();
			}

			target = target.m_Parent;
		}

		return target;
	}

	public bool Equals(Category other)
	{
		return PathsEqual(this, other);
	}

	/// <summary>
	/// 按路径层级逐级比较（忽略大小写）
	/// </summary>
	/// <param name="other"></param>
	/// <returns></returns>
	public int CompareTo(Category other)
	{
		if (other is null)
		{
			return 1; // 自己比谁都大
		}

		if (ReferenceEquals(other, this))
		{
			return 0; // 自己等于自己
		}

		// Segments are ordered root first, so the comparison runs from the top down.
		var left  = CollectSegments(ListPool<string>.Shared.Rent(), this);
		var right = CollectSegments(ListPool<string>.Shared.Rent(), other);

		try
		{
			var count = Math.Min(left.Count, right.Count); // 比较两者共有的目录层级

			for (var i = 0; i < count; i++)
			{
				var a = left[i];
				var b = right[i];

				// 跳过相同的名称
				var result = string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
				if (result != 0)
				{
					return result;
				}
			}

			// 如果前面的层级都相同，继续比较层级数
			return Math.Sign(left.Count - right.Count);
		}
		finally
		{
			// 使用完成后，将列表归还到对象池
			ListPool<string>.Shared.Return(ref left);
			ListPool<string>.Shared.Return(ref right);
		}
	}

	public bool IsSameAs(Category other)
	{
		if (other is null)
		{
			return false;
		}

		if (ReferenceEquals(this, other))
		{
			return true;
		}

		if (!m_Value.Equals(other.m_Value, StringComparison.OrdinalIgnoreCase))
		{
			return false;
		}

		// Case-insensitive, and both chains must end at the same depth.
		return m_Parent?.IsSameAs(other.m_Parent) ?? (other.m_Parent is null);
	}

	/// <summary>
	/// 匹配路径字符串 <br/>
	/// 如果node的完整路径等于path 返回 true (按序号比较) <br/>
	/// </summary>
	/// <param name="node"></param>
	/// <param name="path"></param>
	/// <returns></returns>
	public static bool MatchesOrdinal(Category node, string path)
	{
		return MatchesWith(node, path, StringComparison.Ordinal);
	}

	/// <summary>
	/// 匹配路径字符串 <br/>
	/// 如果node的完整路径等于path 返回 true (忽略大小写) <br/>
	/// </summary>
	/// <param name="node"></param>
	/// <param name="path"></param>
	/// <returns></returns>
	public static bool MatchesIgnoreCase(Category node, string path)
	{
		return MatchesWith(node, path, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// 匹配路径字符串 <br/>
	/// 从结尾开始逐级匹配, 如果node的完整路径等于path 返回 true <br/>
	/// </summary>
	/// <param name="node"></param>
	/// <param name="path"></param>
	/// <param name="comparison"></param>
	/// <returns></returns>
	public static bool MatchesWith(Category node, string path, StringComparison comparison)
	{
		// A null node matches only null text; blank text matches only an empty root.
		if (node is null)
		{
			return path is null;
		}

		if (StringUtil.IsNullOrWhiteSpace(path))
		{
			return node.IsEmpty;
		}

		if (node.m_Parent is null)
		{
			return node.m_Value.Equals(path, comparison);
		}

		// 路径长度不一致的情况下, 直接返回 false
		if (node.PathLength != path.Length)
		{
			return false;
		}

		var offset = path.Length;
		var pathSpan = path.AsSpan();
		var current   = node;
		while (current is not null)
		{
			var segment = current.m_Value;
			var len  = segment.Length;
			// offset is the start of this segment inside path, consumed from the end
			// backwards.
			offset -= len; // 这里必然是大于等于0的, 因为上面已经判断过长度了

			if (current.m_Parent is null)
			{
				if (offset != 0)
				{
					throw new Exception("检查发现意外情况，这种情况根本不该发生");
				}

				// At the root, offset must be 0, so the root name must be the exact prefix.
				return path.StartsWith(segment, comparison);
			}

			// 较短的名称直接逐字符比较
			if (comparison == StringComparison.Ordinal && segment.Length < 16)
			{
				for (var i = len - 1; i >= 0; i--)
				{
					if (segment[i] != path[offset + i])
					{
						return false;
					}
				}
			}
			else
			{
				// 如果最右边的字符不等, 则直接不等, 不必深入比较
				if (comparison == StringComparison.Ordinal && segment[len - 1] != path[offset + len - 1])
				{
					return false;
				}

				if (segment.AsSpan().CompareTo(pathSpan.Slice(offset, len), comparison) != 0)
				{
					return false;
				}
			}

			current = current.m_Parent;

			// One separator char is skipped between segments unless the parent's name already ends
			// with one.
			if (current is not null && !current.m_Value.EndsWith(NativePath.SeparatorString, StringComparison.OrdinalIgnoreCase))
			{
				offset--; // 跳过斜杠
			}
		}

		return true;
	}

	/// <summary>
	/// Case-sensitive and recursive per level, which is consistent with GetHashCode.
	/// </summary>
	public static bool PathsEqual(Category left, Category right)
	{
		if (ReferenceEquals(left, right))
		{
			return true;
		}

		if (right is null || left is null)
		{
			return false;
		}

		return left.Name == right.Name && PathsEqual(left.Parent, right.Parent);
	}

	public bool IsOrdinalMatch(string path)
	{
		return MatchesOrdinal(this, path);
	}

	public bool IsIgnoreCaseMatch(string path)
	{
		return MatchesIgnoreCase(this, path);
	}

	/// <summary>
	/// 判断是否相等
	/// </summary>
	/// <param name="obj"> </param>
	/// <returns> </returns>
	public sealed override bool Equals(object obj)
	{
		if (obj == null)
		{
			return false;
		}

		if (ReferenceEquals(this, obj))
		{
			return true;
		}

		// Exact runtime type is required here, but the typed Equals and == ignore the subclass.
		if (obj.GetType() != this.GetType()) // 数据对像不为同一类,直接剔除
		{
			return false;
		}

		return Equals((Category) obj);
	}

	/// <summary>
	/// True when other equals this node or the ancestor at other's depth, compared
	/// case-insensitively.
	/// </summary>
	private bool SubPathEquals(Category other)
	{
		if (other is null)
		{
			return false;
		}

		if (ReferenceEquals(other, this))
		{
			return true;
		}

		var depth = Depth;
		var otherDepth = other.Depth;
		if (depth < otherDepth)
		{
			return false;
		}

		if (depth == otherDepth)
		{
			if (PathLength != other.PathLength)
			{
				return false;
			}

			return IsSameAs(other);
		}

		// 递归
		if (Parent is null)
		{
			return false;
		}

		return Parent.SubPathEquals(other);
	}

	public sealed override int GetHashCode()
	{
		// Uses the case-sensitive string hash of every level, so nodes equal under PathsEqual hash
		// alike.
		var hash = m_Value.GetHashCode();
		var item = m_Parent;
		while (item is not null)
		{
			hash = (hash * 397) ^ item.m_Value.GetHashCode();
			item = item.m_Parent;
		}

		return hash;
	}

	public NativePath ToPathValue()
	{
		return NativePath.From(ToString());
	}

	public NativePath ToDirectoryValue()
	{
		return NativePath.From(ToDirectoryString());
	}

	/// <summary>
	/// 创建此对像的完整字符串 Ex: [PathFolder1]\[PathFolder2]\[PathFolder3]\[PathFile]
	/// </summary>
	/// <returns> </returns>
	public sealed override string ToString()
	{
		var builder = BuildFullPath();
		var str  = builder.ToString();
		StringBuilderPool.Shared.Return(builder);
		return str;
	}

	/// <summary>
	/// 输出报告
	/// </summary>
	/// <returns></returns>
	public virtual string MultilineString()
	{
		return ToString();
	}

	/// <summary>
	/// 计算完整路径长度，沿父级逐级累加名称长度和分隔符
	/// </summary>
	private int GetFullLength()
	{
		// A root name is taken to carry its own separator. Example: "C:\" + "x" + "y.txt" gives 3
		// + 2 + 5 = 10, the length of "C:\x\y.txt".
		if (m_Parent is null)
		{
			return m_Value.Length;
		}

		var length = m_Value.Length;
		var item   = m_Parent;
		while (item is not null)
		{
			if (item.m_Parent is not null) // 非根
			{
				length++; // 需要分隔符
			}

			length += item.m_Value.Length; // 父级的文件名
			item   =  item.m_Parent;
		}

		return length;
	}

	/// <summary>
	/// 计算层级
	/// </summary>
	private int GetLevelCount()
	{
		// Counts this node plus every ancestor, so a root has depth 1.
		var result = 1;
		var item   = m_Parent;
		while (item is not null)
		{
			result++;
			item = item.m_Parent;
		}

		return result;
	}

	/// <summary>
	/// 输出文件路径，自动在末尾带上斜杠。
	/// </summary>
	/// <returns></returns>
	public string ToDirectoryString()
	{
		var builder = BuildFullPath();
		var lastChar = StringBuilderExtensions.LastChar(builder);
		if (lastChar != Path.DirectorySeparatorChar && lastChar != Path.AltDirectorySeparatorChar)
		{
			builder.Append(Path.DirectorySeparatorChar);
		}

		var str = builder.ToString();
		StringBuilderPool.Shared.Return(builder);
		return str;
	}

	/// <summary>
	/// 复用字符串, 如果name已经存在, 直接返回已存在字符串
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	public static string Intern(string name)
	{
		// With reuse off, later nodes keep their own strings. Nodes already created stay pooled.
		if (!m_EnableStringReuse)
		{
			return name;
		}

		name = s_StringDicts.GetOrAdd(name, name);
		return name;
	}

	/// <summary>
	/// 清除字符串复用字典
	/// </summary>
	public static void ClearInternCache()
	{
		s_StringDicts.Clear();
	}

	public bool IsEmpty => m_Parent is null && StringUtil.IsNullOrEmpty(m_Value);

	public static bool operator ==(Category left, Category right)
	{
		return PathsEqual(left, right);
	}

	public static bool operator !=(Category left, Category right)
	{
		return !PathsEqual(left, right);
	}

	public static bool operator ==(Category left, string right)
	{
		return MatchesOrdinal(left, right);
	}

	public static bool operator !=(Category left, string right)
	{
		return !MatchesOrdinal(left, right);
	}

	/// <summary>
	/// 从根到当前节点依次收集各层名称
	/// </summary>
	/// <param name="segments"></param>
	/// <param name="item"></param>
	/// <returns></returns>
	public static List<string> CollectSegments(List<string> segments, Category item)
	{
		if (item is null)
		{
			return segments;
		}

		// Recurse first so the root's name lands at index 0.
		CollectSegments(segments, item.m_Parent).Add(item.m_Value);
		return segments;
	}
}
