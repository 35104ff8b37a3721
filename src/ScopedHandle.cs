/*
 * Acquire sets the thread error mode to 1 and saves the prior mode, which Dispose restores.
 */
using System;

public struct ScopedHandle : IDisposable {
	bool isModeSet;

	uint previousMode;

	public static ScopedHandle Acquire() {
		ScopedHandle result = default(ScopedHandle);
		result.isModeSet = FileAttributeHelper.NativeMethods.SetThreadErrorMode(1u, out result.previousMode);
		return result;
	}

	public void Dispose() {
		// A default instance or a failed set leaves this false, so Dispose then changes nothing.
		if (isModeSet) {
			FileAttributeHelper.NativeMethods.SetThreadErrorMode(previousMode, out _);
		}
	}
}
