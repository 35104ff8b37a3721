using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Resources;
using System.Security.Cryptography;
using System.Xml;

/// <summary>
/// Reads the licence key files in the data folder. A key file is its payload, followed by an
/// Int32 checksum of the payload and the Int32 format mark 5 (as UpdateDialog and ActivationForm check).
/// The key files are read when the main window is created; a key installed later counts after a restart.
/// </summary>
internal sealed class KeyFileLoader
{
    private static TokenRecord? token;

    private static bool read;

    public KeyFileLoader(MainForm form)
    {
        token = ReadKeyFiles();
        read = true;
    }

    /// <summary>Whether a key file was loaded.</summary>
    public static bool IsLoaded => LoadTokenRecord() != null;

    /// <summary>The licence values of the first valid key file, or null without one.</summary>
    public static TokenRecord? LoadTokenRecord()
    {
        if (!read)
        {
            token = ReadKeyFiles();
            read = true;
        }

        return token;
    }

    private static TokenRecord? ReadKeyFiles()
    {
        string[] files;
        try
        {
            files = DirectoryFiles.GetFilesMatching(NativePath.GetFullPath(AppMode.DataFolder), "*" + StringTable.Get(1912));
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, "Failed to list the key files");
            return null;
        }

        foreach (string file in files)
        {
            try
            {
                byte[] data = File.ReadAllBytes(file);
                if (BitConverter.ToInt32(data, data.Length - 4) != 5 || BitConverter.ToInt32(data, data.Length - 8) != UpdateDialog.GetMD5Signature(data, 0, data.Length - 8))
                {
                    ErrorLogger.LogWarning("Key file '" + file + "' is not valid");
                    continue;
                }

                return ReadToken(data, data.Length - 8);
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException(ex, "Failed to load key file '" + file + "'");
            }
        }

        return null;
    }

    /// <summary>
    /// Decodes the payload (the first <paramref name="length"/> bytes) of a key file into its licence values. The payload
    /// is sealed as LicenseChecker2 reads its licence: the IV, then AES under the SHA-256 of the embedded key resource,
    /// gzip, and an XML element whose attributes are the values. Without that resource nothing can be read.
    /// </summary>
    private static TokenRecord? ReadToken(byte[] data, int length)
    {
        byte[]? keyData;
        try
        {
            keyData = new ResourceManager(StringTable.Get(1856), typeof(KeyFileLoader).Assembly).GetObject(StringTable.Get(1857), CultureInfo.InvariantCulture) as byte[];
        }
        catch (MissingManifestResourceException)
        {
            keyData = null;
        }

        if (keyData == null)
        {
            ErrorLogger.LogWarning("Key file cannot be read without the embedded key");
            return null;
        }

        var aes = Aes.Create();
        var iv = new byte[aes.IV.Length];
        Array.Copy(data, iv, iv.Length);
        var xml = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
        using (var cs = new CryptoStream(new MemoryStream(data, iv.Length, length - iv.Length), aes.CreateDecryptor(SHA256.Create().ComputeHash(keyData), iv), CryptoStreamMode.Read))
        using (var gz = new GZipStream(cs, CompressionMode.Decompress, false))
        {
            xml.Load(gz);
        }

        var values = new Dictionary<string, string>();
        foreach (XmlAttribute item in xml.GetElementsByTagName(StringTable.Get(1858)).Cast<XmlElement>().FirstOrDefault()?.Attributes.Cast<XmlAttribute>() ?? Enumerable.Empty<XmlAttribute>())
        {
            values.Add(item.Name, item.Value);
        }

        return new TokenRecord(values);
    }
}
