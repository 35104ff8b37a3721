using System;
using System.IO;
using System.Resources;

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
    /// is sealed as LicenseChecker2 reads its licence (LicenseChecker2.ReadLicense). Without the embedded key nothing can be read.
    /// </summary>
    private static TokenRecord? ReadToken(byte[] data, int length)
    {
        byte[]? keyData;
        try
        {
            keyData = LicenseChecker2.KeyData;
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

        var values = LicenseChecker2.ReadLicense(new MemoryStream(data, 0, length), keyData);
        return values == null ? null : new TokenRecord(values);
    }
}
