/*
 * Maps paths and folders to rules that cap parallel disk access and acquires their handles. Rules
 * are tried in the order added, each matching when the path starts, ignoring case, with one of its
 * mount points; after them come the fallback rule's mount points, then the default rule. Folder
 * lookups are cached until AddRule or Reset clears the cache. Acquiring two rules takes them in
 * InstanceId order and backs off when the second is busy.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text;

public sealed class AccessSemaphores
{
	private readonly Rule
		defaultSemaphore = new(1, null, false);

	private Rule
		fallbackSemaphore = new(1, null, true);

	private readonly List<Rule>
		rules = new();

	private readonly ConcurrentDictionary<string, Rule> cache = new();

	/// <summary>
	/// The first rule of a pair waits up to 120,000 ms, two minutes; the second gets only the 500
	/// ms short timeout.
	/// </summary>
	private readonly int timeoutMs = 120_000;
	private readonly int shortTimeoutMs = 500;
	public AccessSemaphores() : base()
	{
	}

	public Rule DefaultSemaphore => defaultSemaphore;

	public Rule FallbackSemaphore
	{
		get => fallbackSemaphore;
		set => fallbackSemaphore = value;
	}

	public int TimeoutMs => timeoutMs;

	public int ShortTimeoutMs => shortTimeoutMs;

	public void AddRule(IList<string> mountPoints, int maxDegreeOfParallelism, bool isSsd)
	{
		var rule = new Rule(maxDegreeOfParallelism, mountPoints, isSsd);

		rules.Add(rule);
		// A new rule can change the answer for keys already cached, so every cached answer is
		// dropped.
		cache.Clear();
	}

	public Rule GetSemaphoreForPath(string path)
	{
		if (StringUtil.IsNullOrEmpty(path))
			return DefaultSemaphore;
		if (ArchiveEntry.IsBracedName(path))
			return DefaultSemaphore;
		path = path.Replace("*", string.Empty);
		path = NativePath.TrimQuotes(path);

		var nativePath = NativePath.FromText(path);
		var resolvedPath = NativePath.ToText(PathResolver.ResolveFinalPath(nativePath));
		foreach (var rule in rules)
			foreach (var mountPoint in rule.MountPoints)
				if (resolvedPath.StartsWith(mountPoint, StringComparison.OrdinalIgnoreCase))
					return rule;

		foreach (var mountPoint in FallbackSemaphore.MountPoints)
			if (resolvedPath.StartsWith(mountPoint, StringComparison.OrdinalIgnoreCase))
				return FallbackSemaphore;

		return DefaultSemaphore;
	}

	public Rule GetSemaphoreForItem(Category folder)
	{
		if (folder.IsEmpty) return DefaultSemaphore;
		var path = folder.ToPathValue();
		if (!path.IsValid)
			return DefaultSemaphore;

		var key = NativePath.ToText(path);
		// The key is the unresolved path text, whereas GetSemaphoreForPath resolves the final path
		// on each call and caches nothing.
		if (cache.TryGetValue(key, out var cached))
			return cached;

		foreach (var rule in rules)
			foreach (var mountPoint in rule.MountPoints)
				if (key.StartsWith(mountPoint, StringComparison.OrdinalIgnoreCase))
				{
					cache[key] = rule;
					return rule;
				}

		foreach (var mountPoint in FallbackSemaphore.MountPoints)
			if (key.StartsWith(mountPoint, StringComparison.OrdinalIgnoreCase))
			{
				cache[key] = FallbackSemaphore;
				return FallbackSemaphore;
			}

		cache[key] = DefaultSemaphore;
		return DefaultSemaphore;
	}

	public Rule.SemaphorePair Acquire(Rule rule)
	{
		if (rule == null)
			return Rule.SemaphorePair.Empty;

		return AcquirePair(rule, null);
	}

	public Rule.SemaphorePair AcquirePair(Rule first, Rule second)
	{
		if (first == null && second == null)
			return Rule.SemaphorePair.Empty;

		first ??= second;

		// A single rule, or the same rule twice, is acquired once and its handle fills both slots
		// of the pair.
		if (ReferenceEquals(first, second) || second == null)
		{
			var handle = first.Acquire(TimeoutMs);
			return new Rule.SemaphorePair(handle, handle);
		}

		// Taking the lower InstanceId first means two callers locking the same two rules cannot
		// each hold one while waiting on the other.
		if (second.InstanceId < first.InstanceId)
		{
			SwapRef(ref first, ref second);
		}

		Rule.SemaphoreHandle firstHandle;
		Rule.SemaphoreHandle secondHandle;
		while (true)
		{
			firstHandle = first.Acquire(TimeoutMs);
			// If the long wait fails, that unheld handle fills both slots, and its IsLockHeld
			// shows the failure.
			if (!firstHandle.IsLockHeld) return new Rule.SemaphorePair(firstHandle, firstHandle);
			secondHandle = second.Acquire(ShortTimeoutMs);
			if (secondHandle.IsLockHeld) break;

			// The second rule was busy, so the first is released and the two are swapped; the next
			// loop waits long on the busy rule and only briefly on the other.
			firstHandle.Dispose();
			SwapRef(ref first, ref second);
		}

		return new Rule.SemaphorePair(firstHandle, secondHandle);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static void SwapRef<T>(ref T a, ref T b)
	{
		var tmp = a;
		a = b;
		b = tmp;
	}

	public void Reset()
	{
		rules.Clear();
		cache.Clear();
		PathResolver.ResetCaches();
	}

	public override string ToString()
	{
		var stringBuilder = new StringBuilder("DriveAccessSemaphores:");
		stringBuilder.AppendLine();
		foreach (var rule in rules)
		{
			stringBuilder.AppendLine($"- {rule}");
		}

		return stringBuilder.ToString();
	}
}
