/*
 * Reads an encrypted licence file and exposes its values. The constructor loads a key from the
 * assembly's resources; without one, it leaves NeedsLicense true and reads nothing. With a key, it
 * looks for the licence file in the executable folder and then in the product folders under
 * common, roaming and local application data. ReadLicense decodes the first file found, and the
 * resulting attributes go into DocumentKey and to MainForm.ApplyConfig. HasRequiredFields and
 * IsExpired then set NeedsLicense. Any exception in the constructor is swallowed, leaving fields
 * as they were at that point.
 */
using System;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.IO.Compression;
using System.Collections.Generic;


// This class checks a digital unlock code.
internal sealed class LicenseChecker2
{
	/// <summary>
	/// Lists the executable folder, the product-named subfolders of four special folders, and the
	/// Documents folder itself. An empty product name makes each combined path the special folder
	/// itself.
	/// </summary>
	public static string[] LicenseSearchFolders
	{
		get
		{
			var productName = System.Windows.Forms.Application.ProductName ?? string.Empty;
			return new[]
			{
				Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName) ?? string.Empty,
				Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), productName),
				Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), productName),
				Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), productName),
				Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), productName),
				Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
			};
		}
	}

	public bool NeedsLicense = true;

	private Dictionary<string, string> DocumentKey = new Dictionary<string, string>();
	/// <summary>
	/// The licence file name, taken from the string table.
	/// </summary>
	private string data = StringTable.Get(1855);

	/// <summary>The embedded key that licences are sealed with; null without it.</summary>
	public static byte[] KeyData => new System.Resources.ResourceManager(StringTable.Get(1856), typeof(LicenseChecker2).Assembly)
		.GetObject(StringTable.Get(1857), System.Globalization.CultureInfo.InvariantCulture) as byte[];

	public LicenseChecker2()
	{
		try
		{
			var keyData = KeyData;

			if (keyData != null)
			{
				// Cleared as soon as a key exists, so with a key but no licence file it stays
				// false.
				NeedsLicense = false;
				var path = Path.Combine(Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName) ?? string.Empty, data);
				var productName = System.Windows.Forms.Application.ProductName ?? string.Empty;
				if (!File.Exists(path))
				{
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), productName);
					path = Path.Combine(path, data);
				}
				if (!File.Exists(path))
				{
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), productName);
					path = Path.Combine(path, data);
				}
				if (!File.Exists(path))
				{
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), productName);
					path = Path.Combine(path, data);
				}
				if (File.Exists(path))
				{
					Dictionary<string, string> values;
					using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						values = ReadLicense(fs, keyData);
					}

					if (values != null)
					{
						DocumentKey = values;
						MainForm.ApplyConfig(DocumentKey);

						// True only when both required keys are present and the expiry value is
						// absent or not yet past.
						NeedsLicense = HasRequiredFields() && !IsExpired();
					}
				}
			}
		}
		catch
		{
			// ignored
		}
	}

	/// <summary>
	/// Reads a licence sealed with the embedded key: the IV at the start, then AES under the SHA-256 of the key, gzip,
	/// and an XML element whose attributes are the values. Null where no text can be read.
	/// </summary>
	public static Dictionary<string, string> ReadLicense(Stream fs, byte[] keyData)
	{
		var xml = string.Empty;
		var aes = Aes.Create();
		// The IV length comes from a fresh Aes instance, which is 16 bytes. If the stream is too
		// short to supply it, xml stays empty and the method returns null.
		var iv = new byte[aes.IV.Length];
		// The initialization vector is stored at the start of the file
		if (fs.Read(iv, 0, iv.Length) == iv.Length)
		{
			// The 32-byte SHA-256 hash of the key data serves as the AES key.
			var hash = SHA256.Create().ComputeHash(keyData);

			using (var cs = new CryptoStream(fs, aes.CreateDecryptor(hash, iv), CryptoStreamMode.Read))
				using (var gz = new GZipStream(cs, CompressionMode.Decompress, false))
					using (var sr = new StreamReader(gz))
					{
						xml = sr.ReadToEnd();
					}
		}

		if (StringUtil.IsNotBlank(xml))
		{
			// With no resolver set, external resources referenced by the XML are not loaded.
			var xmlDocument = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
			xmlDocument.LoadXml(xml);
			var values = new Dictionary<string, string>();
			// Only the first element with the string-table tag is read, and its attributes become
			// the values.
			var elements = xmlDocument.GetElementsByTagName(StringTable.Get(1858));
			if (elements.Count > 0)
			{
				var access = elements[0]?.Attributes;

				if (access != null)
				{
					foreach (XmlAttribute item in access)
					{
						values.Add(item.Name, item.Value);
					}
				}
			}

			// A readable text without that element gives an empty dictionary rather than null.
			return values;
		}

		return null;
	}

	public bool HasRequiredFields()
	{
		// Only checks that both keys are present; their values are not checked.
		return DocumentKey.ContainsKey(StringTable.Get(1852)) && DocumentKey.ContainsKey(StringTable.Get(1853));
	}

	public bool IsExpired()
	{
		// Returns false when the expiry key is absent. A value not in the string-table format
		// throws FormatException, which the constructor swallows. The date is compared with the
		// local current time.
		return DocumentKey.ContainsKey(StringTable.Get(1854)) && DateTime.ParseExact(DocumentKey[StringTable.Get(1854)], StringTable.Get(1431), System.Globalization.CultureInfo.InvariantCulture) < DateTime.Now;
	}
}
