/*
 * Checks an update server for newer versions, release notes and package files, downloads those
 * files, and can install a zip package into the program folder after moving the old contents into
 * a backup folder. StartRequestUpdateInfo posts program details, parses the XML reply into
 * UpdateInfo and runs ApplyUpdatesAsync, while RequestHistory parses a changelog reply into
 * NewVersion and ReleaseNotes. DownloadSelfUpdate and HasDownloadedUpdate set DownloadedFilePath,
 * which LaunchDownloadedUpdate then runs or unpacks. A GUID list fetched from the server is kept
 * in Guids and written to, or read from, several candidate files. Static helpers send error
 * reports, check the license and integrity, open web pages and probe for an installed runtime.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.CSharp.RuntimeBinder;

/// <summary>
/// One instance carries the results of a check (UpdateInfo, NewVersion, ReleaseNotes,
/// DownloadedFilePath, Guids) between its calls, while the static members share the cached
/// writability of the install folder and the server address across all instances.
/// </summary>
public sealed class UpdateManager
{
    /// <summary>
    /// Written only by CheckLicense; it is also set to true when verification throws, so only a
    /// clean false result from the checker counts as invalid.
    /// </summary>
    private static bool licenseValid;
    private const string TEMP_DIR_NAME = "DuplicateSameFilesSearcher";
    /// <summary>
    /// Stays null until the first call to CanWriteInstallFolder, which stores the probe result here
    /// for the rest of the process, so later changes to folder permissions are not seen.
    /// </summary>
    private static bool? canWriteInstallFolder;
    /// <summary>
    /// Used by ServerBase whenever the settings name no update server of their own.
    /// </summary>
    private static readonly string defaultServer = StringTable.Get(1522);

    /// <summary>
    /// ProductSiteUrl and HomeUrl read the same table entry, so both hold the same text.
    /// </summary>
    public static readonly string ProductSiteUrl = StringTable.Get(1525);
    public static readonly string HomeUrl = StringTable.Get(1525);
    public static readonly string ContactUrl = StringTable.Get(1526);

    /// <summary>
    /// Starts as true and is changed only by CheckWebView2Runtime, so until that has run it reports
    /// the runtime as present.
    /// </summary>
    public bool RuntimeAvailable { get; private set; } = true;

    // Every request to the update server starts from this base address; the settings file may name another server.
    private static string ServerBase => StringUtil.HasText(UserSettings.UpdateServer) ? UserSettings.UpdateServer : defaultServer;

    /// <summary>
    /// These relative paths are joined onto ServerAddress by CombineUrl; each read looks the text
    /// up again in the string table.
    /// </summary>
    private static string HistoryPath => StringTable.Get(1433);

    private static string UpdateInfoPath => StringTable.Get(1434);

    private static string FilePath => StringTable.Get(1435);

    private static string ErrorReportPath => StringTable.Get(1436);

    /// <summary>
    /// A candidate path ending with this name counts as a dedicated GUID file and is written and
    /// read as it is; any other path gets GuidStreamSuffix appended before writing or is searched
    /// for a stream ending with that suffix.
    /// </summary>
    private string GuidFileName => StringTable.Get(1437);

    private string GuidListHeader => StringTable.Get(1438);

    private string GuidStreamSuffix => StringTable.Get(1439);

    /// <summary>
    /// Null until ParseGuidList or LoadGuidsFromFiles fills it; only entries whose value is true
    /// are written out or returned by GetEnabledGuids.
    /// </summary>
    private Dictionary<Guid, bool> Guids { get; set; }

    /// <summary>
    /// Set only by LoadGuidsFromFiles in stop-at-first mode; SaveGuidData compares it with the
    /// default GUID file path to decide whether that file still needs writing.
    /// </summary>
    private string GuidSourceFile { get; set; }

    /// <summary>
    /// Set by ParseGuidList when the fetched list differs from the loaded one, or by SaveGuidData;
    /// non-null means WriteGuidData will write to these paths.
    /// </summary>
    private IEnumerable<string> PendingGuidTargets { get; set; }

    public UpdateManifest UpdateInfo { get; private set; }

    /// <summary>
    /// Not cleared before each parse, so a version found by an earlier check stays set when a later
    /// reply has no newer one; HasDownloadedUpdate and SaveDownloadedUpdate use it to name the
    /// version folder.
    /// </summary>
    public Version NewVersion { get; private set; }

    public string NewVersionName { get; private set; } = string.Empty;

    public IList<string> ReleaseNotes { get; private set; } = Array.Empty<string>();

    /// <summary>
    /// Set by SaveDownloadedUpdate or HasDownloadedUpdate, and switched by LaunchDownloadedUpdate
    /// to an executable it pulled out of a zip package.
    /// </summary>
    public string DownloadedFilePath { get; private set; } = string.Empty;

    /// <summary>
    /// Raised with exception messages from extraction, backup and restore, which otherwise report
    /// failure only through return values.
    /// </summary>
    public event Action<string> StatusChanged;

    public string ServerAddress
    {
        get => ServerBase;
    }

    /// <summary>
    /// Fills the out dictionary with the resource id, the raw two-letter culture code, a language
    /// value that is replaced by a fixed entry for English, and program, runtime and OS versions.
    /// It returns the history URL, which is empty when ServerAddress is not an absolute URI, in
    /// which case PostRequestAsync returns an empty reply.
    /// </summary>
    private string GetMainVersionUrl(string resourceId, out Dictionary<string, string> parameters)
    {
        string language = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
        if (Localizer.IsEnglishLanguage())
            language = StringTable.Get(1440);
        parameters = new Dictionary<string, string>
            {
                { StringTable.Get(1441), resourceId },
                { StringTable.Get(1442), Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName },
                { StringTable.Get(1443), language },
                { StringTable.Get(1444), UpdateDialog.AssemblyVersion },
                { StringTable.Get(1445), Bootstrapper.InformationalVersion },
                { StringTable.Get(1446), Environment.Version.ToString() },
                { StringTable.Get(1447), Environment.OSVersion.Version.ToString() },
                { StringTable.Get(1448), "1" },
                { StringTable.Get(1449), RuntimeInformation.FrameworkDescription }
            };
        return CombineUrl(ServerAddress, HistoryPath);
    }

    /// <summary>
    /// Runs the request in the background and returns at once; tag null marks an automatic check,
    /// which lets the changelog parser honour a version the user chose to skip.
    /// </summary>
    public void RequestHistory(object tag, string resourceId, Action<object> endAction)
    {
        FaultLoggingTasks.RunWithFaultLogging(async () => await RunRequestHistoryInBackgroundAsync(tag, resourceId, endAction));
    }

    private async Task RunRequestHistoryInBackgroundAsync(object tag, string resourceId, Action<object> endAction)
    {
        try
        {
            // GetMainVersionUrl is evaluated first, so the dictionary it assigns through its out
            // parameter is already filled when it is passed as the second argument.
            string response = await PostRequestAsync(GetMainVersionUrl(resourceId, out Dictionary<string, string> parameters), parameters);
            if (StringUtil.HasText(response))
            {
                AnalyzeUpdateInfo(response, tag);
                // AnalyzeUpdateInfo catches its own errors, so endAction runs whenever the server
                // sent any text, even text that could not be parsed; it does not run on an empty
                // reply or a request error.
                endAction?.Invoke(tag);
            }
        }
        catch (WebException webex)
        {
            ErrorLogger.LogError("WebExcept " + webex.Message + " in RunRequestHistoryInBackground");
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError("Error " + ex.Message + " in RunRequestHistoryInBackground");
        }
    }

    /// <summary>
    /// Fetches the GUID list in the background; all errors, including web errors, are silently
    /// ignored, so Guids simply stays as it was.
    /// </summary>
    public void FetchGuidList(string resourceId)
    {
        FaultLoggingTasks.RunWithFaultLogging(async () => await FetchGuidListAsync(resourceId));
    }

    private async Task FetchGuidListAsync(string resourceId)
    {
        try
        {
            string url = GetMainVersionUrl(resourceId, out Dictionary<string, string> parameters);
            // The extra entry is the only difference from a history request, so the same history
            // URL answers with the GUID list instead of a changelog.
            parameters.Add("cs", "1");
            string response = await PostRequestAsync(url, parameters);
            if (StringUtil.HasText(response))
                ParseGuidList(response);
        }
        catch (WebException)
        {
        }
        catch (Exception)
        {
        }
    }

    public void StartRequestUpdateInfo()
    {
        // Also fire-and-forget; RequestUpdateInfoAsync is async void, so its own try block is the
        // only place its errors are caught.
        FaultLoggingTasks.RunWithFaultLogging(RequestUpdateInfoAsync);
    }

    private async void RequestUpdateInfoAsync()
    {
        try
        {
            // Identifies the program to the server by its assembly GUID and versions; the token
            // entries below are added only when a key file record could be loaded.
            Dictionary<string, string> parameters = new()
            {
                ["appId"] = StringUtil.ToSafeString(GetAssemblyGuid()),
                ["version"] = UpdateDialog.AssemblyVersion,
                ["versionEx"] = Bootstrapper.InformationalVersion,
                ["netversion"] = Environment.Version.ToString(),
                ["osversion"] = Environment.OSVersion.Version.ToString(),
                ["netcore"] = RuntimeInformation.FrameworkDescription
            };
            TokenRecord token = KeyFileLoader.LoadTokenRecord();
            if (token != null)
                parameters["lf.id"] = token.GetGuid().ToString();
            // Issue, expiry, expiry state and scope are sent only for a session-kind token; other
            // tokens send just their id.
            if (token != null && token.IsSessionKind())
            {
                parameters["lf.IssueDate"] = StringUtil.ToSafeString(token.GetIssuedText());
                parameters["lf.ExpDate"] = StringUtil.ToSafeString(token.GetExpiryText());
                parameters["lf.Nc"] = "true";
                parameters["lf.Exp"] = token.IsExpired().ToString();
                parameters["lf.sha1"] = StringUtil.ToSafeString(token.GetScope());
            }
            // Sends both culture names joined by a semicolon, for example "de-DE;en-US" when
            // formats are German and the interface is English.
            parameters["culture"] = CultureInfo.CurrentCulture.Name + ";" + CultureInfo.CurrentUICulture.Name;

            ErrorLogger.LogInfo("RequestUpdateInfoAsync()");
            string response = await PostRequestAsync(CombineUrl(ServerAddress, UpdateInfoPath), parameters);
            ErrorLogger.LogInfo("RequestUpdateInfoAsync() returned:\n" + response);
            UpdateManifest updateInfo = ParseUpdateManifest(response);
            // An empty or unparseable reply yields null, which leaves the previous UpdateInfo in
            // place and applies nothing.
            if (updateInfo == null) return;

            UpdateInfo = updateInfo;
            // ApplyUpdatesAsync reads the manifest back from UpdateInfo, so it has to be stored
            // before this call.
            await ApplyUpdatesAsync();
        }
        catch (WebException webex)
        {
            ErrorLogger.LogError("Error " + webex.Message + " in BeginRequestUpdateInfo");
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError("Error " + ex.Message + " in BeginRequestUpdateInfo");
        }
    }

    /// <summary>
    /// Returns null for a blank reply or for any XML or manifest parsing error, which is logged;
    /// callers treat null as "no update information".
    /// </summary>
    private static UpdateManifest ParseUpdateManifest(string response)
    {
        if (StringUtil.IsNullOrWhiteSpace(response))
            return null;
        try
        {
            return UpdateManifest.FromXml(XDocument.Parse(response).Root);
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(StringTable.Get(939) + ex.Message + StringTable.Get(1450));
            return null;
        }
    }

    /// <summary>
    /// Runs the steps in a fixed order: obsolete files are deleted first, then the key file,
    /// translations and remaining files are downloaded, and a forced zip package is installed last.
    /// UpdateFilesAsync skips the file kinds the earlier steps handle, so each record is downloaded
    /// by one step only. An exception that escapes a step ends the chain and is logged by
    /// RequestUpdateInfoAsync.
    /// </summary>
    private async Task ApplyUpdatesAsync()
    {
        UpdateManifest info = UpdateInfo;
        if (info == null)
            return;
        DeleteObsoleteFiles(info);
        await ProcessKeyfileUpdatesAsync(info);
        await ProcessLanguageUpdatesAsync(info);
        await UpdateFilesAsync(info);
        await ProcessForcedZipPackageUpdatesAsync(info);
    }

    private static void DeleteObsoleteFiles(UpdateManifest info)
    {
        // A record of kind Data is looked for only in the data folder and a record of kind App in
        // the program and user data folders, while Auto records are looked for in all three.
        PathKindPair<NativePath, PackageRecord.RecordKind>[] locations = new PathKindPair<NativePath, PackageRecord.RecordKind>[]
        {
            new PathKindPair<NativePath, PackageRecord.RecordKind>(AppMode.DataFolder, PackageRecord.RecordKind.Data),
            new PathKindPair<NativePath, PackageRecord.RecordKind>(AppLocations.ProgramFolder, PackageRecord.RecordKind.App),
            new PathKindPair<NativePath, PackageRecord.RecordKind>(AppLocations.UserDataFolder, PackageRecord.RecordKind.App)
        };
        PackageRecord.RecordKind anyKind = PackageRecord.RecordKind.Auto;
        foreach (PackageRecord file in info.Records.Where(record => record.IsObsolete).ToArray())
        {
            foreach (PathKindPair<NativePath, PackageRecord.RecordKind> location in locations)
            {
                try
                {
                    NativePath path = location.Path.Combine(file.FileName);
                    if (file.Kind == anyKind || file.Kind == location.Kind)
                    {
                        if (File.Exists(NativePath.GetPath(path)))
                        {
                            // A record with a hash is deleted only if the local file still matches
                            // it, so a changed local copy is kept; ComputeFileHash returns empty
                            // on a read error, which never matches a given hash.
                            if (StringUtil.IsNullOrEmpty(file.Sha1) || file.Sha1.Equals(ComputeFileHash(NativePath.GetPath(path)), StringComparison.OrdinalIgnoreCase))
                                File.Delete(NativePath.GetPath(path));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are caught per location, so one locked file does not stop the
                    // remaining locations or records.
                    ErrorLogger.LogError(StringTable.Get(939) + ex.Message + StringTable.Get(1451));
                }
            }
        }
    }

    private async Task ProcessKeyfileUpdatesAsync(UpdateManifest info)
    {
        // Only the first non-obsolete record with the key file suffix is considered; later matches
        // are ignored.
        PackageRecord file = info.Records.FirstOrDefault(arg0 => !arg0.IsObsolete && arg0.FileName.EndsWith(StringTable.Get(1912), StringComparison.OrdinalIgnoreCase));
        if (file == null)
            return;
        TokenRecord token = KeyFileLoader.LoadTokenRecord();
        // A current token whose scope equals the record's hash is taken to be that same file
        // already, so nothing is done.
        if (token != null && StringUtil.EqualsIgnoreCase(token.GetScope(), file.Sha1))
            return;
        NativePath target = AppMode.DataFolder;
        if (ShouldSkipFile(file, target))
            return;
        // Downloads when there is no token, it has expired or lacks required keys, or it is a
        // session token issued before the record's timestamp; a valid non-session token is never
        // replaced here.
        bool update = token == null || token.IsExpired() || !token.HasRequiredKeys();
        if (!update)
            update = token.IsSessionKind() && token.GetIssued() < file.Timestamp;
        if (!update)
            return;
        try
        {
            await DownloadAndSaveUpdateFileAsync(file, target);
        }
        catch (Exception ex)
        { ErrorLogger.LogError("Error " + ex.Message + " by downloading or applying keyfile update"); }
    }

    /// <summary>
    /// Returns true when the local copy needs no download. A missing file uses the record's
    /// SkipIfMissing flag; a negative FileSize turns off the size test, while a known size that
    /// differs forces a download without hashing; a matching SHA-1 skips. Any error returns false,
    /// so the file is downloaded again.
    /// </summary>
    private static bool ShouldSkipFile(PackageRecord file, NativePath folder)
    {
        try
        {
            NativePath path = folder.Combine(file.LocalFileName);
            FileInfo info = new FileInfo(NativePath.GetPath(path));
            if (!info.Exists)
                return file.SkipIfMissing;
            if (file.FileSize >= 0L && file.FileSize != info.Length)
                return false;
            string hash = ComputeFileHash(NativePath.GetPath(path));
            if (StringUtil.IsNullOrEmpty(hash))
                return false;
            if (StringUtil.HasText(file.Sha1) && hash.Equals(file.Sha1, StringComparison.OrdinalIgnoreCase))
                return true;
            if (StringUtil.HasText(file.Url) && !hash.Equals(file.Url, StringComparison.OrdinalIgnoreCase))
                return true;
            return false;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, StringTable.Get(1452));
            return false;
        }
    }

    /// <summary>
    /// Returns the local path written, the expected path when the file is skipped, or null when the
    /// download failed or failed validation; errors are logged here and not thrown, so callers' own
    /// catch blocks seldom see them.
    /// </summary>
    private async Task<string> DownloadAndSaveUpdateFileAsync(PackageRecord file, NativePath folder)
    {
        if (ShouldSkipFile(file, folder))
        {
            ErrorLogger.LogInfo($"Update skipped for file {file}");
            return NativePath.GetPath(folder.Combine(file.FileName));
        }
        try
        {
            DownloadResult download = await GetFileAsync(file);
            if (download?.Data != null)
            {
                ErrorLogger.LogInfo($"loaded file {file}");
                // The file is saved under LocalFileName while the request to the server uses
                // FileName, so a record can store a file under a different local name.
                string path = NativePath.GetPath(folder.Combine(file.LocalFileName));
                ErrorLogger.LogInfo("saving file into '" + path + "'");
                // Before the first close has saved the settings, the data folder does not exist yet.
                Directory.CreateDirectory(NativePath.GetPath(folder));
                // WriteAllBytes replaces any existing file whole, so an earlier version of the
                // file is overwritten rather than kept.
                File.WriteAllBytes(path, download.Data);
                return path;
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, "DownloadAndSaveUpdateFileAsync");
        }
        return null;
    }

    /// <summary>
    /// Downloads translations whose names match the user's cultures, then the translations archive.
    /// Matching uses every name form of the current format culture and interface culture and of
    /// their parent cultures.
    /// </summary>
    private async Task ProcessLanguageUpdatesAsync(UpdateManifest info)
    {
        ErrorLogger.LogInfo("ProcessLangUpdatesAsync()");
        PackageRecord[] languageFiles = info.Records.Where(record => !record.IsObsolete && record.FileName.EndsWith(StringTable.Get(2253), StringComparison.OrdinalIgnoreCase)).ToArray();
        if (languageFiles.Length > 0)
        {
            HashSet<string> cultures = new HashSet<string>
            {
                Localizer.RequestedLanguage
            };
            CultureInfo currentCulture = CultureInfo.CurrentCulture;
            CultureInfo currentUICulture = CultureInfo.CurrentUICulture;
            // The walk up the parent chain is capped at ten levels and stops once either culture
            // reaches a parent with an empty name. For de-AT the first pass adds the de-AT names,
            // the second adds the de names, and the loop ends because the next parent has an empty
            // name.
            int remaining = 10;
            do
            {
                cultures.Add(currentCulture.EnglishName);
                cultures.Add(currentCulture.ThreeLetterISOLanguageName);
                cultures.Add(currentCulture.ThreeLetterWindowsLanguageName);
                cultures.Add(currentCulture.Name);
                cultures.Add(currentCulture.NativeName);
                cultures.Add(currentCulture.TwoLetterISOLanguageName);
                cultures.Add(currentUICulture.EnglishName);
                cultures.Add(currentUICulture.ThreeLetterISOLanguageName);
                cultures.Add(currentUICulture.ThreeLetterWindowsLanguageName);
                cultures.Add(currentUICulture.Name);
                cultures.Add(currentUICulture.NativeName);
                cultures.Add(currentUICulture.TwoLetterISOLanguageName);
                currentCulture = currentCulture.Parent;
                currentUICulture = currentUICulture.Parent;
                remaining--;
            } while (remaining > 0 && StringUtil.HasText(currentCulture.Name) && StringUtil.HasText(currentUICulture.Name));

            // A translation matches when its file base name contains a culture string, a culture
            // string contains the base name, or the record's Branch equals a culture string; the
            // Contains checks are case-sensitive. For example, a file named "de-DE" matches the
            // culture string "de".
            PackageRecord[] matching = languageFiles
                .Select(record => new LanguageFile<string, PackageRecord>(Path.GetFileNameWithoutExtension(record.FileName), record))
                .ToArray()
                .Where(language => cultures.Any(culture => language.Lang.Contains(culture) || culture.Contains(language.Lang) || language.FileInfo.Branch == culture))
                .Select(language => language.FileInfo)
                .ToArray();
            foreach (PackageRecord file in matching)
                await UpdateLanguageAsync(file);
        }

        PackageRecord archive = info.Records.FirstOrDefault(record => !record.IsObsolete && record.FileName.EndsWith(Localizer.TranslationsArchive, StringComparison.OrdinalIgnoreCase));
        // UpdateFileAsync returns at once for a null record, so a manifest without an archive
        // entry is handled there.
        await UpdateFileAsync(archive);
    }

    /// <summary>
    /// Returns null for text that does not parse; since .NET orders a null Version below any other,
    /// a null here never counts as newer in the comparisons below.
    /// </summary>
    private static Version TryParseVersion(string version)
    {
        Version.TryParse(version, out Version result);
        return result;
    }

    /// <summary>
    /// Used for the translations archive. It skips the download when the newest local translation
    /// file was written at or after the record's timestamp.
    /// </summary>
    private async Task<bool> UpdateFileAsync(PackageRecord file)
    {
        if (file == null)
            return false;
        ErrorLogger.LogInfo("Updating " + file.FileName);
        FileInfo localFile = Localizer.NewestTranslationFile;
        if (localFile != null && localFile.Exists && localFile.LastWriteTimeUtc >= file.Timestamp)
        {
            ErrorLogger.LogInfo($"Updating {file.FileName} skipped because {localFile.LastWriteTimeUtc:s} > {file.Timestamp:s}");
            return false;
        }
        NativePath folder = AppMode.DataFolder;
        // Only a portable copy with a writable program folder stores App and Auto records next to
        // the program; all other cases use the data folder.
        if (CanWriteInstallFolder() && AppMode.IsPortable())
        {
            if (file.Kind == PackageRecord.RecordKind.App || file.Kind == PackageRecord.RecordKind.Auto)
                folder = AppLocations.ProgramFolder;
        }
        ErrorLogger.LogInfo($"Target dir: '{folder}'");
        try
        {
            await DownloadAndSaveUpdateFileAsync(file, folder);
            return true;
        }
        catch (Exception ex)
        { ErrorLogger.LogError("Error " + ex.Message + " by downloading or applying language update"); }
        return true;
    }

    /// <summary>
    /// Skips the download when the local translation has a version that is not older than the
    /// record's and a timestamp that is not older. For example, local 1.2 against record "1.3"
    /// downloads, while a record version that does not parse gives null, so the version test alone
    /// no longer forces a download.
    /// </summary>
    private async Task<bool> UpdateLanguageAsync(PackageRecord file)
    {
        ErrorLogger.LogInfo($"UpdateLanguageAsync({file})");
        LanguageInfo languageInfo = Localizer.LoadTranslationInfo(Path.GetFileNameWithoutExtension(file.FileName));
        if (languageInfo?.Version != null
            && !(languageInfo.Version < TryParseVersion(file.Version))
            && !(languageInfo.Timestamp < file.Timestamp))
            return false;
        NativePath folder = AppMode.DataFolder;
        if (CanWriteInstallFolder() && AppMode.IsPortable())
        {
            if (file.Kind == PackageRecord.RecordKind.App || file.Kind == PackageRecord.RecordKind.Auto)
                folder = AppLocations.ProgramFolder;
        }
        try
        {
            await DownloadAndSaveUpdateFileAsync(file, folder);
            return true;
        }
        catch (Exception ex)
        { ErrorLogger.LogError("Error " + ex.Message + " by downloading or applying language update"); }
        // Returns false only when the download throws; the callers here ignore the result.
        return false;
    }

    private async Task UpdateFilesAsync(UpdateManifest info)
    {
        // Excludes the key file, per-language files and the translations archive, which earlier
        // steps in ApplyUpdatesAsync already handled, so no record is fetched twice.
        PackageRecord[] files = info.Records
            .Where(record => !record.IsObsolete)
            .Where(record => !record.FileName.EndsWith(StringTable.Get(1912), StringComparison.OrdinalIgnoreCase))
            .Where(record => !record.FileName.EndsWith(StringTable.Get(2253), StringComparison.OrdinalIgnoreCase))
            .Where(record => !record.FileName.EndsWith(Localizer.TranslationsArchive, StringComparison.OrdinalIgnoreCase))
            .ToArray();
        foreach (PackageRecord file in files)
        {
            NativePath folder = AppMode.DataFolder;
            // App records are skipped when the program folder cannot be written; every other kind,
            // Auto included, goes to the data folder.
            if (file.Kind == PackageRecord.RecordKind.App)
            {
                if (!CanWriteInstallFolder())
                    continue;
                folder = AppLocations.ProgramFolder;
            }
            await DownloadAndSaveUpdateFileAsync(file, folder);
        }
    }

    /// <summary>
    /// Process zip package updates by applying the update on start, instead of replacing the executable(s) when downloaded.
    /// </summary>
    private async Task ProcessForcedZipPackageUpdatesAsync(UpdateManifest info)
    {
        // Acts only when the manifest holds a zip package whose version parses as newer than the
        // running assembly and which is flagged forced; a version that does not parse gives null
        // and is never newer.
        if (info.ZipPackageUpdate == null || !(TryParseVersion(info.ZipPackageUpdate.Version) > Bootstrapper.AssemblyVersion) || !info.ZipPackageUpdate.IsForced)
            return;
        if (!CanWriteInstallFolder())
            return;
        try
        {
            NativePath tempRoot = NativePath.GetTempFolder();
            NativePath tempDir = tempRoot.Combine(TEMP_DIR_NAME);
            // The package is downloaded into a temp subfolder named after its version, for example
            // "...\<temp name>\2.4.0".
            NativePath target = tempDir.Combine(info.ZipPackageUpdate.Version);
            Directory.CreateDirectory(NativePath.GetPath(target));
            string file = await DownloadAndSaveUpdateFileAsync(info.ZipPackageUpdate, target);
            // A failed download returns null, which ExtractZipPackage treats as an empty name and
            // rejects without touching the program folder.
            ExtractZipPackage(file);
            // On success ExtractZipPackage has already deleted this folder, so the existence check
            // prevents a second delete from throwing.
            if (Directory.Exists(NativePath.GetPath(target)))
                Directory.Delete(NativePath.GetPath(target), true);
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError("Error " + ex.Message + " in ProcessForcedZipPackageUpdatesAsync");
        }
    }

    /// <summary>
    /// Posts the record's name, hash, version and element type, and accepts the reply only if its
    /// length equals the record's Size, it carries a file name and its SHA-1 matches; otherwise, or
    /// on error, it returns null.
    /// </summary>
    private async Task<DownloadResult> GetFileAsync(PackageRecord file)
    {
        if (file == null)
            return null;
        Dictionary<string, string> parameters = new Dictionary<string, string>
        {
            ["appId"] = StringUtil.ToSafeString(GetAssemblyGuid()),
            ["Filename"] = file.FileName,
            ["Sha1"] = file.Sha1,
            ["Version"] = file.Version,
            ["Type"] = file.ElementName
        };
        string url = CombineUrl(ServerAddress, FilePath);
        try
        {
            DownloadResult result = await SendRequestAsync(url, parameters);
            if (result.Data != null && result.Data.Length == file.Size && StringUtil.HasText(result.FileName) && StringUtil.EqualsIgnoreCase(ComputeHash(result.Data), file.Sha1))
                return result;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError("Error " + ex.Message + " in GetFileAsync");
        }
        return null;
    }

    private void AnalyzeUpdateInfo(string response, object tag)
    {
        // A null tag means the check ran without the user asking, which the parsers below use to
        // honour a skipped version.
        bool isAutomaticCheck = tag == null;
        try
        {
            // A reply starting with this marker is parsed as a keys reply; any other reply is
            // parsed as a line-by-line changelog.
            if (response.StartsWith(StringTable.Get(1453), StringComparison.Ordinal))
            {
                AnalyzeUpdateKeysInfo(response, isAutomaticCheck);
            }
            else
            {
                AnalyzeUpdateVersionInfo(response, isAutomaticCheck);
            }

            // When no newer version is known, the download folder from earlier self-updates is
            // removed; a failed delete is logged only as a warning.
            if (NewVersion == null)
            {
                string downloadFolder = NativePath.GetPath(NativePath.GetTempFolder().Combine(StringTable.Get(1454)));
                if (Directory.Exists(downloadFolder))
                {
                    try
                    { Directory.Delete(downloadFolder, true); }
                    catch (Exception ex)
                    { ErrorLogger.LogWarning(StringTable.Get(939) + ex.Message); }
                }
            }

            // Reached only when parsing and cleanup did not throw, so a failed analysis does not
            // record the time of the check.
            AppMode.Current.LastUpdateCheck = DateTime.Now;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(StringTable.Get(939) + ex.Message + StringTable.Get(1455));
        }
    }

    /// <summary>
    /// Reads a newest-first changelog. The first header newer than the running version becomes
    /// NewVersion unless an automatic check meets the skipped version, which stops parsing with no
    /// result. Every line from that header on is a note until a header at or below the running
    /// version ends the loop. With the program at 2.1 and headers 2.3, 2.2, 2.1, NewVersion is 2.3
    /// and the notes cover the 2.3 and 2.2 sections.
    /// </summary>
    private void AnalyzeUpdateVersionInfo(string changelog, bool isAutomaticCheck)
    {
        Version latestVersion = null;
        string latestVersionText = null;
        Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
        List<string> notes = new List<string>();

        // The header prefix is chosen from the reply's content; a reply starting with "#"
        // overrides the marker test, because that check comes last.
        string headerPrefix = StringTable.Get(1421);
        if (changelog.Contains(StringTable.Get(1456)))
            headerPrefix = StringTable.Get(1457);

        if (changelog.StartsWith("#"))
            headerPrefix = StringTable.Get(1458);

        if (StringUtil.HasText(changelog))
        {
            string[] lines = StringUtil.SplitBy(changelog, StringTable.Get(1459), "\n", StringSplitOptions.None);
            char[] separators = new char[] { ' ' };
            foreach (string line in lines)
            {
                if (line.StartsWith(headerPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    // The version is the first space-separated word containing a dot, so a
                    // header's other words are ignored; a header with no dotted word is passed
                    // over.
                    string versionText = line.Split(separators).FirstOrDefault(word => word.Contains("."));

                    if (StringUtil.HasText(versionText))
                    {
                        try
                        {
                            Version version = CoreExtensions.ParseVersion(versionText);

                            if (version <= currentVersion)
                            {
                                break;
                            }
                            if (latestVersion == null)
                            {
                                if (isAutomaticCheck && CoreExtensions.VersionToString(version) == AppMode.Current.SkippedVersion)
                                    break;

                                latestVersionText = versionText;
                                latestVersion = version;
                                if (line.EndsWith("*"))
                                {
                                    // A header line ending with "*" carries the star into
                                    // NewVersionName, while NewVersion keeps just the number.
                                    latestVersionText += "*";
                                }
                            }
                        }
                        catch (Exception ex)
                        { ErrorLogger.LogError(StringTable.Get(939) + ex.Message + StringTable.Get(1460)); }
                    }
                }

                if (latestVersion != null)
                {
                    // The newest header line itself becomes the first note, since latestVersion is
                    // set just before this check; lines before it are never added.
                    notes.Add(line.Trim().Replace(StringTable.Get(1461), string.Empty));
                }
            }
        }

        if (latestVersion != null)
        {
            ReleaseNotes = notes;
            NewVersion = latestVersion;
            NewVersionName = StringUtil.AsString(latestVersionText);
        }
    }

    /// <summary>
    /// Finds the marker, takes the text up to the next "]" as a version, and uses the whole reply
    /// as the only release note. For example, a reply holding the marker followed by "2.4.1]"
    /// yields 2.4.1. The marker must not be at position 0, and NewVersionName is not set by this
    /// path.
    /// </summary>
    private void AnalyzeUpdateKeysInfo(string changelog, bool isAutomaticCheck)
    {
        Version latestVersion = null;
        Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
        List<string> notes = new List<string>();

        int index = changelog.IndexOf(StringTable.Get(1462), StringComparison.Ordinal);
        if (index > 0)
        {
            int indexEnd = changelog.IndexOf("]", index + StringTable.Get(1462).Length, StringComparison.Ordinal);
            if (indexEnd > 0)
            {
                try
                {
                    index += StringTable.Get(1462).Length;
                    Version version = CoreExtensions.ParseVersion(changelog.Substring(index, indexEnd - index));
                    if (version > currentVersion)
                    {
                        if (!isAutomaticCheck || CoreExtensions.VersionToString(version) != AppMode.Current.SkippedVersion)
                        {
                            latestVersion = version;
                            notes.Add(changelog);
                        }
                    }
                }
                catch (Exception ex)
                { ErrorLogger.LogError(StringTable.Get(939) + ex.Message + StringTable.Get(1463)); }
            }
        }

        if (latestVersion != null)
        {
            ReleaseNotes = notes;
            NewVersion = latestVersion;
        }
    }

    /// <summary>
    /// Looks in the temp download folder for a subfolder named exactly as
    /// VersionToString(NewVersion) and takes its first file with either the runnable suffix or the
    /// zip suffix that LaunchDownloadedUpdate handles; that file becomes DownloadedFilePath.
    /// </summary>
    public bool HasDownloadedUpdate()
    {
        if (NewVersion == null)
        {
            return false;
        }
        string downloadFolder = NativePath.GetPath(NativePath.GetTempFolder().Combine(StringTable.Get(1454)));
        if (!Directory.Exists(downloadFolder))
        {
            return false;
        }

        string[] folders = Directory.GetDirectories(downloadFolder);
        string version = CoreExtensions.VersionToString(NewVersion);

        string versionFolder = folders.FirstOrDefault(path => Path.GetFileName(path) == version);
        if (versionFolder == null)
        {
            return false;
        }
        foreach (string file in Directory.GetFiles(versionFolder))
        {
            if (file.EndsWith(StringTable.Get(1464), StringComparison.OrdinalIgnoreCase) ||
                file.EndsWith(StringTable.Get(1465), StringComparison.OrdinalIgnoreCase))
            {
                DownloadedFilePath = file;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sends a GET, since parameters is null, to a URL built by plain string concatenation; the
    /// request header text differs for a portable copy with a writable program folder.
    /// </summary>
    public void DownloadSelfUpdate(Action<bool> endAction)
    {
        string updateRequestHeader = StringTable.Get(1466);
        if (AppMode.IsPortable() && CanWriteInstallFolder())
            updateRequestHeader = StringTable.Get(954);
        string url = ServerBase + StringTable.Get(1467) + updateRequestHeader + StringTable.Get(1468) + UpdateDialog.AssemblyVersion +
                     StringTable.Get(1469) + Environment.Version;
        FaultLoggingTasks.RunWithFaultLogging(async () =>
        {
            try
            {
                DownloadResult result = await SendRequestAsync(url, null);
                byte[] data = result.Data;
                if (data != null && data.Length > 0)
                {
                    // SaveDownloadedUpdate calls endAction itself, so this returns at once to keep
                    // endAction from running twice.
                    SaveDownloadedUpdate(result.Data, result.FileName, endAction);
                    return;
                }
                ErrorLogger.LogError("No data by downloading of the new version");
            }
            catch (WebException)
            {
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError("Error " + ex.Message + " by downloading of the new version");
            }
            // Reached on empty data and on any error, so endAction runs exactly once on every
            // path.
            endAction?.Invoke(false);
        });
    }

    /// <summary>
    /// Saves into the temp download folder, under a version subfolder when NewVersion is known, and
    /// calls endAction exactly once with the outcome.
    /// </summary>
    private void SaveDownloadedUpdate(byte[] data, string fileName, Action<bool> endAction)
    {
        if (data == null || StringUtil.IsNullOrEmpty(fileName))
        {
            endAction?.Invoke(false);
            return;
        }
        NativePath folder = NativePath.GetTempFolder().Combine(StringTable.Get(1454));
        bool success = false;
        try
        {
            if (NewVersion != null)
            {
                string version = CoreExtensions.VersionToString(NewVersion);
                folder = folder.Combine(version);
            }
            Directory.CreateDirectory(NativePath.GetPath(folder));
            string path = NativePath.GetPath(folder.Combine(fileName));
            int counter = 2;
            // A file that can be deleted is replaced under the same name; if deleting fails with
            // IOException, for example because the file is locked, a new name is tried with the
            // counter inserted before the extension, counting up from 2 until a free or deletable
            // name is found.
            while (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch (IOException)
                {
                    string name = Path.GetFileNameWithoutExtension(fileName) + StringTable.Get(1406) + counter.ToString(CultureInfo.InvariantCulture) + "]" + Path.GetExtension(fileName);
                    path = NativePath.GetPath(folder.Combine(name));
                    counter++;
                }
            }
            File.WriteAllBytes(path, data);
            success = true;
            DownloadedFilePath = path;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(StringTable.Get(939) + ex.Message + StringTable.Get(1470));
        }
        endAction?.Invoke(success);
    }

    /// <summary>
    /// Probes by creating a file with a random GUID name in the program folder; DeleteOnClose
    /// removes it when the using block disposes the stream, even on the early return.
    /// </summary>
    public static bool CanWriteInstallFolder()
    {
        if (canWriteInstallFolder.HasValue)
            return canWriteInstallFolder.Value;
        // Setting false before the probe means a probe that throws is cached as "not writable" and
        // not retried.
        canWriteInstallFolder = false;
        try
        {
            NativePath folder = AppLocations.ProgramFolder;
            using (FileStream stream = new FileStream(NativePath.GetPath(folder.Combine(Guid.NewGuid().ToString())), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 8, FileOptions.DeleteOnClose))
            {
                canWriteInstallFolder = true;
                return true;
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogInfo(StringTable.Get(939) + ex.Message + StringTable.Get(1471));
        }
        return false;
    }

    /// <summary>
    /// Clears attributes such as read-only on the folder, its files and, recursively, its
    /// subfolders so that a following recursive Directory.Delete can remove them; per-item failures
    /// are logged, but errors listing a folder propagate to the caller.
    /// </summary>
    private static void ResetAttributes(DirectoryInfo directory)
    {
        if (!directory.Exists)
            return;
        try
        {
            directory.Attributes = FileAttributes.Normal;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(StringTable.Get(939) + ex.Message + StringTable.Get(1472) + directory + StringTable.Get(1473));
        }
        foreach (FileInfo file in directory.GetFiles())
        {
            try
            {
                file.Attributes = FileAttributes.Normal;
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(StringTable.Get(939) + ex.Message + StringTable.Get(1474) + file + StringTable.Get(1473));
            }
        }
        foreach (DirectoryInfo subDirectory in directory.GetDirectories())
            ResetAttributes(subDirectory);
    }

    /// <summary>
    /// Only an installed, non-portable copy with a writable program folder removes this named
    /// subfolder from the program and user data folders, never when it is the current data folder;
    /// every error is ignored.
    /// </summary>
    public static void CleanupOldInstallFolders()
    {
        try
        {
            if (!AppMode.IsPortable() && CanWriteInstallFolder())
            {
                NativePath folder = AppLocations.ProgramFolder.Combine(StringTable.Get(469));
                if (Directory.Exists(NativePath.GetPath(folder)) && !folder.IsSameAs(AppMode.DataFolder))
                    Directory.Delete(NativePath.GetPath(folder), true);
                folder = AppLocations.UserDataFolder.Combine(StringTable.Get(469));
                if (Directory.Exists(NativePath.GetPath(folder)) && !folder.IsSameAs(AppMode.DataFolder))
                    Directory.Delete(NativePath.GetPath(folder), true);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Removes the temp download folder unless keepDownloads is set, the install backup folder,
    /// files in an old-files folder last written more than 15 days ago (16 days is removed, 10 days
    /// is kept), and entries named by a pattern list file in the program folder.
    /// </summary>
    public static void CleanupUpdateFolders(bool keepDownloads = false)
    {
        NativePath tempFolder = NativePath.GetTempFolder().Combine(StringTable.Get(1454));
        try
        {
            if (!keepDownloads && Directory.Exists(NativePath.GetPath(tempFolder)))
                Directory.Delete(NativePath.GetPath(tempFolder), true);
        }
        catch (Exception)
        {
        }
        try
        {
            NativePath programFolder = AppLocations.ProgramFolder;
            string backupFolder = NativePath.GetPath(programFolder.Combine(StringTable.Get(1475)));
            if (Directory.Exists(backupFolder))
            {
                ResetAttributes(new DirectoryInfo(backupFolder));
                Directory.Delete(backupFolder, true);
            }
            NativePath oldFilesFolder = AppLocations.UserDataFolder.Combine(StringTable.Get(1476));
            if (Directory.Exists(NativePath.GetPath(oldFilesFolder)))
            {
                DateTime now = DateTime.UtcNow;
                foreach (string file in Directory.EnumerateFiles(NativePath.GetPath(oldFilesFolder)).Where(path => (now - File.GetLastWriteTimeUtc(path)).TotalDays > 15d))
                    FileCleaner.DeleteFile(file);
            }
            NativePath listFile = programFolder.Combine(StringTable.Get(1477));
            if (!File.Exists(NativePath.GetPath(listFile)))
                return;
            foreach (string pattern in File.ReadAllLines(NativePath.GetPath(listFile)))
            {
                try
                {
                    if (StringUtil.IsNullOrWhiteSpace(pattern))
                        continue;
                    // Each non-blank line is a search pattern; matching files are deleted, and
                    // only when no file matched are matching directories deleted recursively. A
                    // failing pattern is written to the console and the next one is tried.
                    string[] files = Directory.GetFiles(NativePath.GetPath(programFolder), pattern);
                    foreach (string file in files)
                        FileCleaner.DeleteFile(file);
                    if (files.Length == 0)
                    {
                        foreach (string directory in Directory.GetDirectories(NativePath.GetPath(programFolder), pattern))
                            Directory.Delete(directory, true);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
            // The list file is deleted after one pass, so its patterns run only once.
            FileCleaner.DeleteFile(NativePath.GetPath(listFile));
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(StringTable.Get(939) + ex.Message + StringTable.Get(1478));
        }
    }

    /// <summary>
    /// Turns DownloadedFilePath into a running update. A zip whose name has the setup prefix first
    /// has its matching executable entry unpacked beside it; a runnable file is started and the
    /// main form closed; any other zip is installed into the program folder and the first
    /// executable found is started. Errors while unpacking or starting are logged and rethrown.
    /// </summary>
    public bool LaunchDownloadedUpdate()
    {
        if (DownloadedFilePath.EndsWith(StringTable.Get(1465), StringComparison.OrdinalIgnoreCase) && Path.GetFileName(DownloadedFilePath).StartsWith(StringTable.Get(1479), StringComparison.OrdinalIgnoreCase))
        {
            using (ZipArchive package = ZipFile.OpenRead(DownloadedFilePath))
            {
                foreach (ZipArchiveEntry entry in package.Entries)
                {
                    if (entry.Name.StartsWith(StringTable.Get(1479), StringComparison.OrdinalIgnoreCase) && entry.Name.EndsWith(StringTable.Get(1464), StringComparison.OrdinalIgnoreCase))
                    {
                        string target = NativePath.Join(Path.GetDirectoryName(DownloadedFilePath), entry.Name);
                        try
                        {
                            if (File.Exists(target))
                                File.Delete(target);
                            using (Stream source = entry.Open())
                            {
                                using (FileStream destination = File.Create(target))
                                    source.CopyTo(destination);
                                DownloadedFilePath = target;
                                // Only the first matching entry is unpacked, and
                                // DownloadedFilePath now points to it, so the runnable check below
                                // starts it.
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.LogException(ex, StringTable.Get(1480));
                            throw;
                        }
                    }
                }
            }
        }

        if (DownloadedFilePath.EndsWith(StringTable.Get(1464), StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                Process.Start(DownloadedFilePath);
                // Closing the main form lets the started installer replace the program's files.
                MainForm.Instance?.Close();
                return true;
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException(ex, StringTable.Get(1481) + DownloadedFilePath + ")");
                throw;
            }
        }
        if (DownloadedFilePath.EndsWith(StringTable.Get(1465), StringComparison.OrdinalIgnoreCase) && ExtractZipPackage(DownloadedFilePath))
        {
            try
            {
                string executable = AppLocations.FindExecutable(StringTable.Get(1482), false);
                if (StringUtil.HasText(executable))
                {
                    Process.Start(executable);
                    return true;
                }
                executable = AppLocations.FindExecutable(StringTable.Get(1483), false);
                if (StringUtil.HasText(executable))
                {
                    Process.Start(executable);
                    return true;
                }
                executable = AppLocations.FindExecutable(Application.ExecutablePath, false);
                if (StringUtil.HasText(executable))
                {
                    Process.Start(executable);
                    return true;
                }
                executable = AppLocations.FindExecutable(StringTable.Get(1484), true);
                if (StringUtil.HasText(executable))
                {
                    Process.Start(executable);
                    return true;
                }
                // Returns true even when no executable was found, because the package was already
                // installed.
                return true;
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException(ex, StringTable.Get(1481) + Application.ExecutablePath + ")");
                throw;
            }
        }
        return false;
    }

    /// <summary>
    /// Requires the zip suffix and a writable program folder. It moves the current contents into
    /// the backup folder, unpacks every entry into the program folder keeping entry timestamps, and
    /// on any error reports it and moves the backup back, replacing files of the same name. On
    /// success the folder holding the package is deleted.
    /// </summary>
    public bool ExtractZipPackage(string file)
    {
        if (file == null)
            file = string.Empty;
        bool success = false;
        if (!file.EndsWith(StringTable.Get(1465), StringComparison.OrdinalIgnoreCase))
            return success;
        if (!CanWriteInstallFolder())
            return false;
        try
        {
            string programFolder = NativePath.GetPath(AppLocations.ProgramFolder);
            using (ZipArchive package = ZipFile.OpenRead(file))
            {
                // When the backup cannot be made, nothing is unpacked and the method returns
                // false.
                if (BackupInstallFolder())
                {
                    foreach (ZipArchiveEntry entry in package.Entries)
                    {
                        using (Stream source = entry.Open())
                        {
                            string target = NativePath.Join(programFolder, entry.FullName.Replace('/', Path.DirectorySeparatorChar));
                            // Rejects an entry whose resolved path leaves the program folder,
                            // which ends extraction and triggers the restore below.
                            if (!IsInsideFolder(programFolder, target))
                                throw new IOException("Invalid entry path in package: " + entry.FullName);
                            // Entry names ending in a separator are folder entries with no
                            // content, so only the folder is created.
                            if (target.EndsWith(Path.DirectorySeparatorChar.ToString()))
                            {
                                Directory.CreateDirectory(target);
                                continue;
                            }
                            Directory.CreateDirectory(NativePath.GetParent(target, false));
                            using (FileStream destination = File.Create(target))
                                source.CopyTo(destination);
                            File.SetLastWriteTimeUtc(target, entry.LastWriteTime.UtcDateTime);
                        }
                    }
                    success = true;
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, StringTable.Get(1485));
            OnStatusChanged(ex.Message);
            RestoreInstallFolder(false);
        }
        if (success)
        {
            try
            {
                string folder = StringUtil.OrEmpty(Path.GetDirectoryName(file));
                ResetAttributes(new DirectoryInfo(folder));
                Directory.Delete(folder, true);
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(StringTable.Get(939) + ex.Message + StringTable.Get(1486) + file);
            }
        }
        return success;
    }

    /// <summary>
    /// Resolves both paths with GetFullPath, so ".." parts are applied before comparing. With
    /// folder C:\App, the entry "..\x" resolves to C:\x and fails; the separator added to the root
    /// keeps a sibling such as C:\AppOld from passing. The comparison ignores case.
    /// </summary>
    private static bool IsInsideFolder(string folder, string path)
    {
        string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            root += Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Moves every top-level file and folder of the program folder into the backup folder, except
    /// the backup folder itself and the two named folders. It proceeds only when the backup folder
    /// is missing or empty, and on any error moves what was already moved back.
    /// </summary>
    private bool BackupInstallFolder()
    {
        try
        {
            NativePath programFolder = AppLocations.ProgramFolder;
            NativePath backupFolder = programFolder.Combine(StringTable.Get(1475));
            // The downloaded package being installed stays; ExtractZipPackage deletes its folder once it is unpacked.
            CleanupUpdateFolders(true);
            if (!Directory.Exists(NativePath.GetPath(backupFolder)) || Directory.GetFileSystemEntries(NativePath.GetPath(backupFolder)).Length == 0)
            {
                Directory.CreateDirectory(NativePath.GetPath(backupFolder));
                string[] files = Directory.GetFiles(NativePath.GetPath(programFolder));
                string[] directories = Directory.GetDirectories(NativePath.GetPath(programFolder));
                foreach (string file in files)
                {
                    NativePath source = NativePath.FromString(file);
                    NativePath target = backupFolder.Combine(NativePath.GetPath(source.GetName()));
                    File.Move(NativePath.GetPath(source), NativePath.GetPath(target));
                }
                foreach (string directory in directories.Where(path => path != NativePath.GetPath(backupFolder)))
                {
                    NativePath source = NativePath.FromString(directory);
                    if (!source.GetName().ToString().Equals(StringTable.Get(469)))
                    {
                        if (!source.GetName().ToString().Equals(StringTable.Get(1476)))
                        {
                            NativePath target = backupFolder.Combine(NativePath.GetPath(source.GetName()));
                            Directory.Move(NativePath.GetPath(source), NativePath.GetPath(target));
                        }
                    }
                }
                return true;
            }
        }
        catch (Exception ex)
        {
            OnStatusChanged(ex.Message);
            RestoreInstallFolder(false);
        }
        return false;
    }

    /// <summary>
    /// Moves the backup contents back into the program folder; keepExisting decides whether files
    /// already there win.
    /// </summary>
    private void RestoreInstallFolder(bool keepExisting)
    {
        try
        {
            NativePath programFolder = AppLocations.ProgramFolder;
            string backupFolder = NativePath.GetPath(programFolder.Combine(StringTable.Get(1475)));
            RestoreFolder(programFolder, backupFolder, keepExisting);
        }
        catch (Exception ex)
        {
            OnStatusChanged(ex.Message);
        }
    }

    /// <summary>
    /// With keepExisting false, existing files and folders are deleted and replaced by the backup
    /// copies; with true, files already present stay, the backup copies are left in place, and
    /// folders are merged recursively. An error stops the rest of this level and is reported
    /// through StatusChanged.
    /// </summary>
    private void RestoreFolder(NativePath target, string source, bool keepExisting)
    {
        try
        {
            string[] files = Directory.GetFiles(source);
            string[] directories = Directory.GetDirectories(source);
            foreach (string file in files)
            {
                NativePath sourceFile = NativePath.FromString(file);
                NativePath targetFile = target.Combine(NativePath.GetPath(sourceFile.GetName()));
                if (File.Exists(NativePath.GetPath(targetFile)))
                {
                    if (keepExisting)
                        continue;
                    File.Delete(NativePath.GetPath(targetFile));
                }
                File.Move(NativePath.GetPath(sourceFile), NativePath.GetPath(targetFile));
            }
            foreach (string directory in directories)
            {
                NativePath sourceDirectory = NativePath.FromString(directory);
                NativePath targetDirectory = target.Combine(NativePath.GetPath(sourceDirectory.GetName()));
                if (Directory.Exists(NativePath.GetPath(targetDirectory)))
                {
                    if (keepExisting)
                    {
                        RestoreFolder(targetDirectory, NativePath.GetPath(sourceDirectory), true);
                        continue;
                    }
                    Directory.Delete(NativePath.GetPath(targetDirectory), true);
                }
                Directory.Move(NativePath.GetPath(sourceDirectory), NativePath.GetPath(targetDirectory));
            }
        }
        catch (Exception ex)
        {
            OnStatusChanged(ex.Message);
        }
    }

    public void SaveGuidData()
    {
        // With nothing pending, the list is still written to the default GUID file unless it was
        // loaded from exactly that file, so a list read from another candidate is copied to the
        // default path.
        if (PendingGuidTargets == null && GuidSourceFile != AppMode.GetGuidFilePath())
            PendingGuidTargets = new string[] { AppMode.GetGuidFilePath() };
        if (PendingGuidTargets != null)
            WriteGuidData(PendingGuidTargets);
    }

    /// <summary>
    /// Writes the enabled GUIDs as raw 16-byte values, three GUIDs giving 48 bytes, to each target
    /// that exists or is a dedicated GUID file; other paths get the stream suffix appended. Each
    /// target is truncated before writing, and when the base file already existed its last-write
    /// time is read first and restored afterwards.
    /// </summary>
    private void WriteGuidData(IEnumerable<string> targets)
    {
        Dictionary<Guid, bool> guids = Guids;
        if (guids == null || guids.Count <= 0)
            return;
        MemoryStream data = new MemoryStream();
        foreach (byte[] bytes in Guids.Where(pair => pair.Value).Select(pair => pair.Key.ToByteArray()))
            data.Write(bytes, 0, bytes.Length);
        DateTime lastWrite = default(DateTime);
        foreach (string file in targets)
        {
            if (File.Exists(file) || file.EndsWith(GuidFileName))
            {
                try
                {
                    string target = file;
                    if (!file.EndsWith(GuidFileName))
                        target = file + GuidStreamSuffix;
                    bool created = true;
                    if (File.Exists(file))
                    {
                        lastWrite = File.GetLastWriteTimeUtc(file);
                        created = false;
                    }
                    using (FileStream stream = FileOpener.Open(target, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
                    {
                        if (stream.Length > 0L)
                            stream.SetLength(0L);
                        data.WriteTo(stream);
                    }
                    File.SetLastWriteTimeUtc(file, lastWrite);
                    if (created)
                        File.SetCreationTimeUtc(file, lastWrite);
                }
                catch (Exception ex)
                {
                    ErrorLogger.LogError(StringTable.Get(939) + ex.Message + StringTable.Get(1487));
                }
            }
        }
    }

    /// <summary>
    /// Reads GUIDs from the candidate files in order and merges them into Guids as enabled. A file
    /// other than the dedicated one is read only through a stream whose name ends with
    /// GuidStreamSuffix; a file with a single stream is passed over.
    /// </summary>
    public void LoadGuidsFromFiles(bool stopAtFirst)
    {
        byte[] buffer = new byte[16];
        foreach (string file in GetGuidFileCandidates())
        {
            if (File.Exists(file))
            {
                try
                {
                    string suffix = string.Empty;
                    if (!file.EndsWith(GuidFileName))
                    {
                        IList<string> streams = FileAttributeHelper.GetStreamNames(file);
                        if (streams.Count == 1)
                            continue;
                        suffix = StringUtil.OrEmpty(streams.FirstOrDefault(name => name.EndsWith(GuidStreamSuffix)));
                        if (StringUtil.IsNullOrEmpty(suffix))
                            continue;
                    }
                    using (FileStream stream = FileOpener.Open(file + suffix, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // Reads 16 bytes at a time; a short tail is ignored, so 40 bytes yield 2
                        // GUIDs.
                        while (StreamExtensions.ReadFully(stream, buffer, buffer.Length) == buffer.Length)
                        {
                            Guid guid = new Guid(buffer);
                            if (Guids == null)
                                Guids = new Dictionary<Guid, bool>();
                            Guids[guid] = true;
                        }
                    }
                    // In stop-at-first mode loading ends after the first file read while Guids is
                    // non-null, and that file is recorded for SaveGuidData.
                    if (stopAtFirst && Guids != null)
                    {
                        GuidSourceFile = file;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.LogError(StringTable.Get(939) + ex.Message + StringTable.Get(1488));
                }
            }
        }
    }

    /// <summary>
    /// Returns a copy of the enabled keys, so later changes to Guids do not alter the sequence a
    /// caller holds.
    /// </summary>
    public IEnumerable<Guid> GetEnabledGuids()
    {
        Dictionary<Guid, bool> guids = Guids;
        if (guids != null && guids.Count > 0)
            return Guids.Where(pair => pair.Value).Select(pair => pair.Key).ToList();
        return Enumerable.Empty<Guid>();
    }

    /// <summary>
    /// Order matters to LoadGuidsFromFiles: the default GUID file, files in the program's
    /// translations folder, two name patterns in the program folder, a file in the shared
    /// application data folder, and the temp GUID file. An error stops the list where it is,
    /// keeping the paths already added.
    /// </summary>
    private IEnumerable<string> GetGuidFileCandidates()
    {
        List<string> files = new List<string>();
        try
        {
            files.Add(AppMode.GetGuidFilePath());
            string programFolder = NativePath.GetPath(AppLocations.ProgramFolder);
            files.AddRange(DirectoryFiles.GetAllFiles(Path.Combine(programFolder, Localizer.TranslationsFolder)));
            files.AddRange(DirectoryFiles.GetFilesMatching(programFolder, StringTable.Get(1489)));
            files.AddRange(DirectoryFiles.GetFilesMatching(programFolder, StringTable.Get(1490)));
            files.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringTable.Get(1491)));
            files.Add(NativePath.GetPath(NativePath.GetTempFolder().Combine(GuidFileName)));
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(StringTable.Get(939) + ex.Message + StringTable.Get(1492));
        }
        return files;
    }

    private void ParseGuidList(string response)
    {
        try
        {
            // A reply without the list header is ignored and leaves Guids unchanged.
            if (!response.StartsWith(GuidListHeader))
                return;
            string[] lines = StringUtil.SplitBy(response, StringTable.Get(1459), "\n", StringSplitOptions.RemoveEmptyEntries);
            Dictionary<Guid, bool> guids = new Dictionary<Guid, bool>();
            // Lines shorter than 32 characters are dropped; longer ones go to the Guid
            // constructor, and a line it rejects is logged and skipped.
            foreach (string line in lines.Select(text => text.Trim()).Where(text => text.Length >= 32))
            {
                try
                {
                    Guid guid = new Guid(line);
                    guids[guid] = true;
                }
                catch (Exception ex)
                {
                    ErrorLogger.LogError(StringTable.Get(939) + ex.Message + StringTable.Get(1493));
                }
            }
            bool changed = false;
            // Change is detected only against an existing list: a different count or a new key, so
            // {A,B} replaced by {A,C} counts as changed; the very first list fetched sets no
            // pending targets.
            if (Guids != null)
                changed = Guids.Count != guids.Count || guids.Keys.Any(key => !Guids.ContainsKey(key));
            Guids = guids;
            if (changed)
                PendingGuidTargets = GetGuidFileCandidates();
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(StringTable.Get(939) + ex.Message + StringTable.Get(1493));
        }
    }

    /// <summary>
    /// Blocks while posting the message with both culture names, and returns the server's reply
    /// text, or empty when the URL is not absolute or the request fails.
    /// </summary>
    public static string SendErrorReport(string message)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>
        {
            { StringTable.Get(1494), message },
            { StringTable.Get(1495), CultureInfo.CurrentCulture.ToString() },
            { StringTable.Get(1496), CultureInfo.CurrentUICulture.ToString() }
        };
        return PostRequest(CombineUrl(ServerBase, ErrorReportPath), parameters);
    }

    public static bool CheckLicense()
    {
        try
        {
            // The assignment stores the verification result before the test; a false result is
            // logged as fatal.
            if (!(licenseValid = LicenseChecker.Verify()))
                ErrorLogger.Logger.Fatal(StringTable.Get(1350));
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(StringTable.Get(1351) + ex.Message);
            licenseValid = true;
        }
        return licenseValid;
    }

    private void OnStatusChanged(string message)
    {
        StatusChanged?.Invoke(message);
    }

    /// <summary>
    /// Sends a GET when parameters is null and a form-encoded POST otherwise; a new HttpClient is
    /// created for every call.
    /// </summary>
    public static async Task<DownloadResult> SendRequestAsync(string url, IDictionary<string, string> parameters = null)
    {
        // Without an absolute server address (the hidden base is a placeholder) there is no server to ask.
        if (!Uri.TryCreate(url, UriKind.Absolute, out _))
            return DownloadResult.Empty;
        using (HttpClient client = new HttpClient())
        {
            if (parameters == null)
            {
                using (HttpResponseMessage response = await client.GetAsync(url))
                    return await ReadResponseAsync(response);
            }
            using (FormUrlEncodedContent content = new FormUrlEncodedContent(parameters))
            {
                using (HttpResponseMessage response = await client.PostAsync(url, content))
                    return await ReadResponseAsync(response);
            }
        }
    }

    /// <summary>
    /// Returns Empty for a failed status or an empty body. The file name comes from a response
    /// header or, failing that, from the part of a content header value (split at ";") that starts
    /// with a given prefix, with the prefix removed; when neither gives one, the name is empty.
    /// </summary>
    private static async Task<DownloadResult> ReadResponseAsync(HttpResponseMessage response)
    {
        if (!response.IsSuccessStatusCode)
            return DownloadResult.Empty;
        byte[] data = await response.Content.ReadAsByteArrayAsync();
        if (data.Length == 0)
            return DownloadResult.Empty;
        string fileName = response.Headers
            .Where(header => header.Key == StringTable.Get(1418))
            .Select(header => header.Value.FirstOrDefault())
            .FirstOrDefault();
        if (StringUtil.IsBlank(fileName))
        {
            fileName = EnumerableExtensions.FirstOrEmpty(response.Content.Headers
                    .Where(header => header.Key == StringTable.Get(2254))
                    .Select(header => header.Value.FirstOrDefault()))
                .Split(';', StringSplitOptions.None)
                .Select(part => part.Trim())
                .Where(part => part.StartsWith(StringTable.Get(2255)))
                .Select(part => part.Replace(StringTable.Get(2255), string.Empty))
                .FirstOrDefault();
        }
        return new DownloadResult(data, StringUtil.ToSafeString(fileName));
    }

    public static string PostRequest(string url, IDictionary<string, string> parameters)
    {
        // Runs the async request on the thread pool and blocks on Result, so a failure reaches the
        // caller wrapped in an AggregateException.
        return Task.Run(async () => await PostRequestAsync(url, parameters)).Result;
    }

    public static async Task<string> PostRequestAsync(string url, IDictionary<string, string> parameters)
    {
        // Returns empty for a URL that is not absolute, which CombineUrl produces when no usable
        // server is set.
        if (!Uri.TryCreate(url, UriKind.Absolute, out _))
            return string.Empty;
        using (FormUrlEncodedContent content = new FormUrlEncodedContent(parameters))
        {
            using (HttpClient client = new HttpClient())
            {
                HttpResponseMessage response = await client.PostAsync(url, content);
                if (!response.IsSuccessStatusCode)
                    return string.Empty;
                // A failed status also gives empty text, so callers cannot tell a server error
                // from an empty reply.
                return await response.Content.ReadAsStringAsync() ?? string.Empty;
            }
        }
    }

    /// <summary>
    /// Resolves the addend against the base by URI rules: with a base path of /x/y/ the addend z
    /// becomes /x/y/z, but with /x/y it becomes /x/z. A base that is not absolute gives an empty
    /// string, which the request methods treat as no server.
    /// </summary>
    public static string CombineUrl(string host, string addend) => Uri.TryCreate(host, UriKind.Absolute, out Uri baseUri) ? new Uri(baseUri, addend).ToString() : string.Empty;

    private string GetAssemblyGuid()
    {
        // Reads the GuidAttribute from this class's assembly; an assembly without one yields null.
        GuidAttribute attribute = GetType().Assembly.GetCustomAttributes(typeof(GuidAttribute), true).FirstOrDefault() as GuidAttribute;
        if (attribute == null)
            return null;
        return StringUtil.AsString(attribute.Value);
    }

    /// <summary>
    /// Returns empty for a missing or unreadable file; the callers treat empty as "no match".
    /// </summary>
    private static string ComputeFileHash(string path)
    {
        try
        {
            if (File.Exists(path))
                return ComputeHash(File.ReadAllBytes(path));
        }
        catch (Exception)
        {
        }
        return string.Empty;
    }

    private static string ComputeHash(byte[] data)
    {
        // Produces the SHA-1 as 40 uppercase hex characters without dashes; callers compare it
        // ignoring case.
        return BitConverter.ToString(SHA1.Create().ComputeHash(data)).Replace("-", string.Empty);
    }

    /// <summary>
    /// Checks each loaded component's text for a marker and compares the 16 hex digits after it
    /// with a constant. If that fails, it calls a member on the component through dynamic binding
    /// and compares the first 8 bytes of the returned array. step and dynamicStep record how far
    /// the checks got and are not reset between components, so the last component reaching a
    /// comparison decides the result. Failure stores details and queues an error report.
    /// </summary>
    public static void VerifyIntegrity()
    {
        int step = 1;
        int dynamicStep = 0;
        Exception error = null;
        string text = null;
        try
        {
            foreach (object component in AppMode.Current.LoadedComponents)
            {
                if (component != null)
                {
                    text = StringUtil.AsString(component);
                    string marker = Encoding.ASCII.GetString(Convert.FromBase64String(StringTable.Get(1497)));
                    int index = text.IndexOf(marker, StringComparison.Ordinal);
                    // The marker must not be at position 0, and at least 16 characters must follow
                    // it for step 3 to be reached.
                    if (index > 0)
                    {
                        step = 2;
                        if (text.Length >= index + marker.Length + 16)
                        {
                            step = 3;
                            if (ulong.TryParse(text.Substring(index + marker.Length, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ulong value))
                            {
                                step = 4;
                                AppMode.Current.IsIntegrityVerified = (value ^ 18446744073709551614ul) == 10393885954458269165ul;
                                if (AppMode.Current.IsIntegrityVerified)
                                    step = 0;
                            }
                        }
                        if (step > 0)
                        {
                            try
                            {
                                dynamicStep = 1;
                                CallSite<Func<CallSite, object, object>> site = CallSite<Func<CallSite, object, object>>.Create(
                                    Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(
                                        CSharpBinderFlags.None,
                                        StringTable.Get(1498),
                                        null,
                                        typeof(MainForm),
                                        new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                                dynamicStep = 2;
                                if (site.Target(site, component) is byte[] data)
                                {
                                    dynamicStep = 3;
                                    AppMode.Current.IsIntegrityVerified = (BitConverter.ToUInt64(data, 0) ^ 18446744073709551614ul) == 17020625640224734865ul;
                                }
                            }
                            catch (Exception ex)
                            {
                                error = ex;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            error = ex;
        }
        if (!AppMode.Current.IsIntegrityVerified)
        {
            AppMode.Current.IntegrityDetails = $"{step}/{dynamicStep}:{error}";
            AppMode.Current.PendingErrorReport = StringTable.Get(1499) + step + StringTable.Get(1500) + text;
        }
        // A success reached only through the dynamic call also queues a report, since step is then
        // still above zero.
        if (AppMode.Current.IsIntegrityVerified && step != 0 && dynamicStep == 3)
        {
            AppMode.Current.PendingErrorReport = StringTable.Get(1501) + step + StringTable.Get(1502) + text;
        }
    }

    /// <summary>
    /// Sends the queued report once; the sent flag is set only after SendErrorReport returns, so a
    /// failed attempt is retried on a later call, and every error is ignored.
    /// </summary>
    public static void ReportPendingError()
    {
        if (StringUtil.HasText(AppMode.Current.PendingErrorReport) && !AppMode.Current.ErrorReportSent)
        {
            try
            {
                SendErrorReport(AppMode.Current.PendingErrorReport);
                AppMode.Current.ErrorReportSent = true;
            }
            catch (Exception)
            {
            }
        }
    }

    public static void OpenProductSite()
    {
        string url = ProductSiteUrl;
        // English users get an extra suffix on the site address before the second suffix is
        // appended.
        if (Localizer.IsEnglishLanguage())
            url += StringTable.Get(1503);
        try
        {
            FileOpener.OpenWithDesktop(url + StringTable.Get(1504));
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, StringTable.Get(1505));
        }
    }

    /// <summary>
    /// Opens the same language-dependent site address as OpenProductSite without the second suffix;
    /// errors are logged only.
    /// </summary>
    public static void OpenInstalledApp()
    {
        try
        {
            string url = ProductSiteUrl;
            if (Localizer.IsEnglishLanguage())
                url += StringTable.Get(1503);
            FileOpener.OpenWithDesktop(url);
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, StringTable.Get(1506));
        }
    }

    public static void OpenDocumentation()
    {
        try
        {
            // The page opened depends on whether the OS is 64-bit; errors are logged and rethrown,
            // unlike the other open methods.
            FileOpener.OpenWithDesktop(Environment.Is64BitOperatingSystem ? StringTable.Get(1508) : StringTable.Get(1507));
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, StringTable.Get(1509));
            throw;
        }
    }

    /// <summary>
    /// Formats a mail-style link from the address, a subject carrying the informational version and
    /// a language-dependent body, opens it, and then copies the address to the clipboard whether or
    /// not opening worked.
    /// </summary>
    public static void OpenSupportRequest()
    {
        string subject = string.Format(CultureInfo.InvariantCulture, StringTable.Get(1510), Bootstrapper.InformationalVersion);
        string body = StringTable.Get(1511);
        if (Localizer.IsEnglishLanguage())
            body = StringTable.Get(1512);
        string url = string.Format(CultureInfo.InvariantCulture, StringTable.Get(1513), StringTable.Get(1514), subject, body);
        try
        {
            FileOpener.OpenWithDesktop(url);
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, StringTable.Get(1515));
        }
        try
        {
            Clipboard.SetText(StringTable.Get(1514));
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, StringTable.Get(1516));
        }
    }

    /// <summary>
    /// Checks once whether a runtime is installed: older OS versions and systems where the library
    /// cannot be loaded are left alone, and otherwise a helper process runs hidden and its output
    /// decides RuntimeAvailable.
    /// </summary>
    public void CheckWebView2Runtime()
    {
        if (AppMode.Current.WebView2Checked)
            return;
        if (Environment.OSVersion.Version < new Version(6, 2))
            return;
        try
        {
            if (FileAttributeHelper.NativeMethods.LoadLibrary(StringTable.Get(1517)) == IntPtr.Zero)
                return;
        }
        catch (Exception)
        {
            return;
        }
        try
        {
            using Process process = Process.Start(new ProcessStartInfo(StringTable.Get(1518), StringTable.Get(1519))
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            });
            if (process == null)
                return;
            // Reading all output before WaitForExit keeps a full output pipe from blocking the
            // child process while this thread waits.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // For this exit code the check is marked done and RuntimeAvailable keeps its previous
            // value.
            if (process.ExitCode == -1073741515)
            {
                AppMode.Current.WebView2Checked = true;
                return;
            }
            RuntimeAvailable = output.Contains(StringTable.Get(1520));
            // The check is marked done only when the runtime was found, so a missing runtime is
            // checked again on a later call.
            if (RuntimeAvailable)
                AppMode.Current.WebView2Checked = true;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, StringTable.Get(1521));
        }
    }
}
