/*
 * Lists hash algorithm choices; Auto is zero and default, None is 127.
 */
using System.Reflection;

namespace DuplicateSearcher.Enums
{
	[Obfuscation(Exclude = true, ApplyToMembers = true, StripAfterObfuscation = true)]
	public enum HashAlg
	{
		Auto,
		SHA1,
		SHA256,
		XxHash128,
		None = 127
  }
}
