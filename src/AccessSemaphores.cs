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

	public void AddRule(IList<string> path, int readUnit, bool infiniteRead)
	{
		var rule = new Rule(readUnit, path, infiniteRead);

		rules.Add(rule);
		cache.Clear();
	}

	public Rule GetSemaphoreForPath(string arg0)
	{
		if (StringUtil.IsNullOrEmpty(arg0))
			return DefaultSemaphore;
		if (ArchiveEntry.IsBracedName(arg0))
			return DefaultSemaphore;
		arg0 = arg0.Replace("*", string.Empty);
		arg0 = NativePath.TrimQuotes(arg0);

		var text = NativePath.FromText(arg0);
		var text2 = NativePath.ToText(PathResolver.ResolveFinalPath(text));
		foreach (var item3 in rules)
			foreach (var item4 in item3.MountPoints)
				if (text2.StartsWith(item4, StringComparison.OrdinalIgnoreCase))
					return item3;

		foreach (var item in FallbackSemaphore.MountPoints)
			if (text2.StartsWith(item, StringComparison.OrdinalIgnoreCase))
				return FallbackSemaphore;

		return DefaultSemaphore;
	}

	public Rule GetSemaphoreForItem(Category arg0)
	{
		if (arg0.IsEmpty) return DefaultSemaphore;
		var eh = arg0.ToPathValue();
		if (!eh.IsValid)
			return DefaultSemaphore;

		var key = NativePath.ToText(eh);
		if (cache.TryGetValue(key, out var dhandle))
			return dhandle;

		foreach (var item2 in rules)
			foreach (var item3 in item2.MountPoints)
				if (key.StartsWith(item3, StringComparison.OrdinalIgnoreCase))
				{
					cache[key] = item2;
					return item2;
				}

		foreach (var item in FallbackSemaphore.MountPoints)
			if (key.StartsWith(item, StringComparison.OrdinalIgnoreCase))
			{
				cache[key] = FallbackSemaphore;
				return FallbackSemaphore;
			}

		cache[key] = DefaultSemaphore;
		return DefaultSemaphore;
	}

	public Rule.SemaphorePair Acquire(Rule arg0)
	{
		if (arg0 == null)
			return Rule.SemaphorePair.Empty;

		return AcquirePair(arg0, null);
	}

	public Rule.SemaphorePair AcquirePair(Rule handle, Rule dhandle2)
	{
		if (handle == null && dhandle2 == null)
			return Rule.SemaphorePair.Empty;

		handle ??= dhandle2;

		if (ReferenceEquals(handle, dhandle2) || dhandle2 == null)
		{
			var tmp = handle.Acquire(TimeoutMs);
			return new Rule.SemaphorePair(tmp, tmp);
		}

		if (dhandle2.InstanceId < handle.InstanceId)
		{
			SwapRef(ref handle, ref dhandle2);
		}

		Rule.SemaphoreHandle dhandle3;
		Rule.SemaphoreHandle gcHandle;
		while (true)
		{
			dhandle3 = handle.Acquire(TimeoutMs);
			if (!dhandle3.IsLockHeld) return new Rule.SemaphorePair(dhandle3, dhandle3);
			gcHandle = dhandle2.Acquire(ShortTimeoutMs);
			if (gcHandle.IsLockHeld) break;

			dhandle3.Dispose();
			SwapRef(ref handle, ref dhandle2);
		}

		return new Rule.SemaphorePair(dhandle3, gcHandle);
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
