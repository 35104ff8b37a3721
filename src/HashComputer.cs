/*
 * Computes digests with a lazily created XxHash128, SHA-256 or SHA-1 object, chosen at
 * construction. Callers either feed chunks through Append and then call FinishHash, which returns
 * the digest and resets the object for the next input, or hash a whole stream with HashStream.
 * HashBytes is one-shot and does not touch the held hasher for the three named algorithms.
 */
using System;
using System.IO;
using System.IO.Hashing;
using System.Security.Cryptography;
using DuplicateSearcher.Enums;

public class HashComputer : IDisposable
{
	private HashAlgorithm? cryptoHash;

	private NonCryptographicHashAlgorithm? nonCryptoHash;

	private readonly HashAlg hashAlg;

	private HashAlg Algorithm => hashAlg;

	public HashComputer(HashAlg hashAlg)
	{
		this.hashAlg = hashAlg;
	}

	public void Reset()
	{
		if (Algorithm == HashAlg.XxHash128)
		{
			nonCryptoHash?.Reset();
		}
		else if (Algorithm == HashAlg.SHA256 || Algorithm == HashAlg.SHA1)
		{
			cryptoHash?.Initialize();
		}
	}

	/// <summary>
	/// Creates the hasher only on first use; an algorithm value outside the three listed leaves
	/// both fields null.
	/// </summary>
	private void EnsureCreated()
	{
		if (Algorithm == HashAlg.XxHash128)
		{
			if (nonCryptoHash == null)
			{
				nonCryptoHash = new XxHash128();
			}
		}
		else if (Algorithm == HashAlg.SHA256)
		{
			if (cryptoHash == null)
			{
				cryptoHash = SHA256.Create();
			}
		}
		else if (Algorithm == HashAlg.SHA1 && cryptoHash == null)
		{
			cryptoHash = SHA1.Create();
		}
	}

	public byte[] HashBytes(byte[] buffer, int offset, int count)
	{
		if (Algorithm == HashAlg.XxHash128)
		{
			// Slicing is only needed for a partial range; both paths hash the same bytes.
			if (!(offset == 0 && buffer.Length == count))
			{
				return XxHash128.Hash(buffer.AsSpan().Slice(offset, count));
			}
			return XxHash128.Hash(buffer);
		}
		if (Algorithm == HashAlg.SHA256)
		{
			using (var sha256 = SHA256.Create()) return sha256.ComputeHash(buffer, offset, count);
		}
		if (Algorithm == HashAlg.SHA1)
		{
			using (var sha1 = SHA1.Create()) return sha1.ComputeHash(buffer, offset, count);
		}
		if (cryptoHash is not null)
		{
			return cryptoHash.ComputeHash(buffer, offset, count);
		}
		return Array.Empty<byte>();
	}

	public void Append(byte[] buffer, int count)
	{
		EnsureCreated();
		if (nonCryptoHash is not null)
		{
			nonCryptoHash.Append(buffer.AsSpan().Slice(0, count));
		}
		else if (cryptoHash is not null)
		{
			// Only the first count bytes are fed in; the null output buffer means the call just
			// updates the running state.
			cryptoHash.TransformBlock(buffer, 0, count, null, 0);
		}
	}

	public byte[] FinishHash()
	{
		// If neither Append nor HashStream has run yet, no hasher exists, so an empty array comes
		// back.
		if (nonCryptoHash is not null)
		{
			return nonCryptoHash.GetHashAndReset();
		}
		if (cryptoHash is not null)
		{
			cryptoHash.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
			byte[]? hash = cryptoHash.Hash;
			if (hash == null)
			{
				hash = Array.Empty<byte>();
			}
			// Re-initialising lets the same instance start a fresh digest on the next Append.
			cryptoHash.Initialize();
			return hash;
		}
		return Array.Empty<byte>();
	}

	public byte[] HashStream(Stream stream)
	{
		EnsureCreated();
		if (nonCryptoHash is not null)
		{
			nonCryptoHash.Append(stream);
			return nonCryptoHash.GetHashAndReset();
		}
		if (cryptoHash is not null)
		{
			return cryptoHash.ComputeHash(stream);
		}
		return Array.Empty<byte>();
	}

	public void Dispose()
	{
		cryptoHash?.Dispose();
	}
}
