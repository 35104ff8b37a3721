/*
 * Builds and serves the program's translation tables. CacheTranslate collects the built-in texts
 * once into defaultTranslations by asking Labels and a fixed set of localizable objects to export
 * them. Translate and TranslateWith look keys up in the table chosen by SetLanguage, falling back
 * to those defaults. GetAvailableLanguages scans several folders and a zip archive, recording each
 * translation file path and its date in translationFileDates. ReadTranslationText later uses those
 * records to pick the newest copy of a named language, so LoadTranslationInfo and
 * LoadTranslationDictionary find nothing until a scan has run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

internal static class Localizer
{
	/// <summary>
	/// Stays null until SetLanguage stores a table. From then on, Translate prefers it over the
	/// built-in defaults.
	/// </summary>
	public static Dictionary<string, string> CustomTranslations;
	/// <summary>
	/// Built lazily by CacheTranslate. A non-null value means the defaults have already been
	/// collected.
	/// </summary>
	private static Dictionary<string, string> defaultTranslations;
	/// <summary>
	/// Set while CacheTranslate is exporting texts. Translate returns an empty result during that
	/// time instead of looking anything up.
	/// </summary>
	private static bool isLoading;

	private const string AboutTranslationPlaceholder = "%about_translation%";
	private const string DescriptionPlaceholder = "%Description%";
	private const string LanguageCodePlaceholder = "%language_code%";
	private const string VersionPlaceholder = "%version%";
	private const string DatePlaceholder = "%date%";

	/// <summary>
	/// Reading this builds the default table on first use, so it never returns null after a
	/// successful build.
	/// </summary>
	public static Dictionary<string, string> Translations
	{
		get
		{
			if (defaultTranslations == null)
			{
				CacheTranslate();
			}
			return defaultTranslations;
		}
	}

	/// <summary>
	/// Picks, from the archives recorded by GetAvailableLanguages, the one written most recently.
	/// It is null before any scan has found an archive.
	/// </summary>
	public static FileInfo NewestTranslationFile { get { return translationArchives.OrderByDescending(k => k.LastWriteTimeUtc).FirstOrDefault(); } }

	public static bool IsLoading { get { return isLoading; } private set { isLoading = value; } }

	/// <summary>
	/// Checks the operating system's two-letter culture code against three codes from the string
	/// table. Only when that fails does it check the language chosen through SetLanguage.
	/// </summary>
	public static bool IsEnglishLanguage()
	{
		string systemLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
		bool isEnglish = systemLanguage == StringTable.Get(1440) || systemLanguage == StringTable.Get(1832) || systemLanguage == StringTable.Get(1833);
		if (!isEnglish)
		{
			string currentLanguage = CurrentLanguageCode;
			isEnglish = currentLanguage == StringTable.Get(1440) || currentLanguage == StringTable.Get(1832) || currentLanguage == StringTable.Get(1833);
		}
		return isEnglish;
	}

	/// <summary>
	/// Yields lazily, one object per step. Apart from the main form, each object exists only to
	/// export its texts and is disposed by CacheTranslate right after.
	/// </summary>
	private static IEnumerable<ILocalizable> GetLocalizables()
	{
		yield return MainForm.Instance;
		yield return new MenuTranslator();
		yield return new DialogTranslator(null);
		yield return new ExportDialog(null, null);
		yield return new StatusTranslator();
		yield return new ButtonTranslator();
		yield return new ErrorTranslator(null);
		yield return new LabelTranslator(null);
		yield return new TooltipTranslator(true);
		yield return new HeaderTranslator();
		yield return new MessageTranslator("", "");
		yield return new FormTranslator(null);
		yield return new ControlTranslator(null);
		yield return new UpdateDialog();
		yield return new TitleTranslator(null);
	}

	/// <summary>
	/// Gets all available translations
	/// </summary>
	public static IEnumerable<string> GetAvailableLanguages()
	{
		try
		{
			// The candidate folders, in order, are: the translations folder next to the
			// executable, the program folder, the translations folder in the data folder, and the
			// data folder itself.
			var candidates = new NativePath[] { NativePath.FromString(AppLocations.FindExecutable(TranslationsFolder, false)), AppLocations.ProgramFolder, AppMode.DataFolder.Combine(TranslationsFolder), AppMode.DataFolder };
			var languageNames = new List<string>();

			IoMeter meter = IoMeter.StartNew();
			foreach (var directory in candidates)
			{
				if (Directory.Exists(NativePath.GetPath(directory)))
				{
					var scanFiles = DirectoryFiles.GetFilesMatching(NativePath.GetPath(directory), StringTable.Get(1834));
					foreach (var scanFile in scanFiles)
					{
						try
						{
							// Records the file's write time under its full path. A failure is only
							// logged, and the file's name is still listed below.
							translationFileDates[scanFile] = File.GetLastWriteTime(scanFile);
						}
						catch (Exception ex)
						{
							ErrorLogger.LogWarning($"{StringTable.Get(939)}{ex.Message}{StringTable.Get(1835)}{scanFile})");
						}
					}
					// Names starting with an underscore are not offered as languages, but their
					// dates were still recorded above.
					var translationNames = scanFiles
						.Select(x => StringUtil.Normalize(Path.GetFileNameWithoutExtension(x)))
						.Where(k => !k.StartsWith("_", StringComparison.Ordinal));
					languageNames.AddRange(translationNames);

					var zipFile = directory.Combine(TranslationsArchive);
					if (File.Exists(NativePath.GetPath(zipFile)))
					{
						translationArchives.Add(new FileInfo(NativePath.GetPath(zipFile)));
						using (var zipArchive = ZipFile.OpenRead(NativePath.GetPath(zipFile)))
						{
							var entries = zipArchive.Entries.Where(k => k.Name.EndsWith(StringTable.Get(2253), StringComparison.OrdinalIgnoreCase)).ToList();
							foreach (var entry in entries)
							{
								// Archive entries are keyed as the archive path joined with the
								// entry name. ReadTranslationText recognises such keys by the
								// archive name they contain.
								translationFileDates[NativePath.GetPath(zipFile.Combine(entry.Name))] = entry.LastWriteTime.DateTime;
							}
							var zippedNames = entries.Select(k => StringUtil.Normalize(Path.GetFileNameWithoutExtension(k.Name)));
							languageNames.AddRange(zippedNames);
						}
					}
				}
			}

			meter.Stop();
			// Cleanup runs only after every folder has been scanned, because it compares dates
			// across all recorded copies.
			RemoveOldTranslationFiles();
			// Duplicates are removed without regard to case, so a language present both loose and
			// inside the archive is listed once.
			return languageNames.Distinct(StringComparer.OrdinalIgnoreCase);
		}
		catch (Exception ex)
		{
			ErrorLogger.LogException(ex, StringTable.Get(1836));
		}
		// Any failure during the scan is logged and yields an empty list.
		return Enumerable.Empty<string>();
	}

	/// <summary>
	/// First deletes three fixed folders under the data folder, ignoring errors. It then deletes
	/// each recorded data-folder file whose path lacks a string-table marker, when another recorded
	/// file of the same name is more than a year newer. For example, a copy written fourteen months
	/// before its newest namesake is deleted, while one written eleven months before is kept.
	/// </summary>
	private static void RemoveOldTranslationFiles()
	{
		try
		{
			foreach (var path in new[] { StringTable.Get(1), StringTable.Get(1837), StringTable.Get(1838) })
			{
				var folder = Path.Combine(NativePath.GetPath(AppMode.DataFolder), path);
				if (Directory.Exists(folder))
				{
					try
					{
						Directory.Delete(folder, true);
					}
					catch
					{
						// ignored
					}
				}
			}

			// Remove old entries from the Dictionary of files
			var dataFolderFiles = translationFileDates.Keys
				.Where(k => k.StartsWith(NativePath.GetPath(AppMode.DataFolder), StringComparison.OrdinalIgnoreCase))
				.Where(k => k.IndexOf(StringTable.Get(2273), StringComparison.OrdinalIgnoreCase) < 0).ToList();
			// Groups every recorded path by file name, extension included. Each group contains the
			// file itself, so the newest date is never older than the file's own.
			var filesByName = translationFileDates.Keys.ToLookup(k => Path.GetFileName(k), k => new DatedEntry<string, DateTime>(k, translationFileDates[k]));
			foreach (var file in dataFolderFiles)
			{
				var baseName = Path.GetFileName(file);
				var fileDate = translationFileDates[file];
				// The record is dropped only when FileCleaner reports that the file was actually
				// deleted.
				if (filesByName[baseName].OrderByDescending(k => k.Date).First().Date > fileDate.AddYears(1) && FileCleaner.DeleteFile(file))
				{
					translationFileDates.Remove(file);
				}
			}
		}
		catch (Exception ex)
		{
			ErrorLogger.LogWarning(StringTable.Get(939) + ex.Message + StringTable.Get(1839));
		}
	}

	/// <summary>
	/// Uses the table set by SetLanguage when there is one, and otherwise the defaults.
	/// </summary>
	public static OptionalText Translate(string key, string suffix = null, string fallbackTranslation = null)
	{
		if (IsLoading)
		{
			return OptionalText.Empty;
		}
		CacheTranslate();
		return TranslateWith(CustomTranslations ?? Translations, key, suffix, fallbackTranslation);
	}

	/// <summary>
	/// A key may carry arguments after pipe characters: the text before the first pipe is looked
	/// up, and the rest is formatted into the translation. For example, key "Greeting|Bob" with
	/// suffix "_Tip" looks up "Greeting_Tip" and formats it with ["Bob"]. A missing entry returns
	/// the caller's fallback unchanged. Without a fallback, it returns the default table's text.
	/// </summary>
	public static OptionalText TranslateWith(Dictionary<string, string> translations, string key, string suffix = null, string fallbackTranslation = null)
	{
		if (key == null)
			return OptionalText.Empty;
		if (translations == null)
			translations = Translations;
		var arguments = Array.Empty<string>();
		var lookupKey = key;
		if (lookupKey.Contains('|'))
		{
			// Only the first part is the key. Empty parts between pipes are kept as empty
			// arguments.
			var parts = lookupKey.Split('|', StringSplitOptions.None);
			lookupKey = parts[0];
			arguments = parts.Skip(1).ToArray();
		}
		if (StringUtil.HasText(suffix))
		{
			// The suffix is appended after the arguments are split off, so it never becomes part
			// of an argument.
			lookupKey += suffix;
		}

		if (translations.TryGetValue(lookupKey, out var translation))
		{
			if (arguments.Length > 0)
			{
				translation = StringUtil.FormatText(translation, arguments);
			}
			return OptionalText.FromText(translation);
		}

		if (fallbackTranslation != null)
		{
			return OptionalText.FromText(fallbackTranslation);
		}

		CacheTranslate();

		// The default table is consulted only when it is not the table already searched, which
		// avoids a second identical lookup.
		if (defaultTranslations != null && !CoreExtensions.IsSameReference(translations, defaultTranslations) && defaultTranslations.TryGetValue(lookupKey, out translation))
		{
			return OptionalText.FromText(translation);
		}

		return OptionalText.Empty;
	}

	/// <summary>
	/// Returns null when no text can be read or no records parse. Version, language code and date
	/// are taken from their string-table keys, and each may be null.
	/// </summary>
	public static LanguageInfo LoadTranslationInfo(string name)
	{
		var fileText = ReadTranslationText(name, out var sourceFile);
		if (StringUtil.IsNullOrEmpty(fileText)) { return null; }

		IoMeter meter = IoMeter.StartNew();
		Dictionary<string, string> translations = ParseKeyValues(fileText);
		meter.Stop();
		if (translations.Count > 0)
		{
			var version = DictionaryExtensions.GetValueOrNull<string, string>(translations, StringTable.Get(1840));
			var languageCode = DictionaryExtensions.GetValueOrNull<string, string>(translations, StringTable.Get(1841));
			var date = DictionaryExtensions.GetValueOrNull<string, string>(translations, StringTable.Get(1842));
			return new LanguageInfo(sourceFile, name, languageCode, version, date);
		}

		return null;
	}

	#region Translation Parse

	/// <summary>
	/// Reads all key=value translation records from a translation text.
	/// </summary>
	/// <param name="fileText">The translation text.</param>
	/// <returns>A dictionary of key/value where key is the translation key and value the translated text.</returns>
	public static Dictionary<string, string> ParseKeyValues(string fileText)
	{
		if (fileText == null)
		{
			fileText = string.Empty;
		}
		// These characters are stripped from the start of a key, so a list-style line such as "-
		// Save=..." yields the key "Save".
		char[] trimChars = { '*', ' ', '+', '-' };
		// Reading Translations builds the defaults first if needed. Keys are compared without
		// regard to case.
		var translations = new Dictionary<string, string>(Translations.Count, StringComparer.OrdinalIgnoreCase);

		try
		{
			// Splits on a string-table separator as well as on CR and LF, dropping empty lines.
			var allLines = fileText.Split(new[] { StringTable.Get(1459), "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
			// A comma-separated list from the string table. Each token is replaced by a newline
			// inside values.
			var newlineTokens = StringTable.Get(1843).Split(',', StringSplitOptions.RemoveEmptyEntries);
			foreach (var line in allLines.Select(rawLine => rawLine.Trim()))
			{
				// Check we have a valid line
				if (line.Length <= 3 || line[0] == ';')
				{
					// Lines of three characters or fewer are skipped here, which guarantees that
					// line[1] exists for the comment test below.
					continue;
				}

				// Is line just a comment?
				if (line[0] == '/' && line[1] == '/')
				{
					continue;
				}

				// Get the 2 parts: key and translation strings
				var index = line.IndexOf('=');
				// A line with no '=' or one starting with '=' is skipped. Only the first '='
				// splits the line, so "Title = A=B" gives the key "Title" and the value "A=B".
				if (index <= 0) { continue; }
				var key = line[..index].Trim().TrimStart(trimChars);
				// Trim and remove unwanted double quotes.
				var value = new StringBuilder(line[(index + 1)..].Trim());
				// Quotes are stripped only when the value both starts and ends with one.
				if (value.Length > 0 && value[0] == '"' && value[^1] == '"')
				{
					value.Remove(0, 1);
					value.Remove(value.Length - 1, 1);
				}
				// Trim and convert non code C readable chars.
				value = DecodeEscapes(value);

				// Tokens are replaced after escape decoding, so the replacement newlines are not
				// decoded again.
				foreach (var token in newlineTokens)
				{
					value = value.Replace(token, "\n");
				}

				// Records with an empty key or value are dropped. A later duplicate key overwrites
				// the earlier one.
				if (key.Length > 0 && value.Length > 0)
				{
					// Set the dictionary
					translations[key] = value.ToString();
				}
			}
		}
		catch (Exception ex)
		{
			// A failure is logged, and the records parsed up to that point are still returned.
			ErrorLogger.LogException(ex, StringTable.Get(1844));
		}
		return translations;
	}
	#endregion

	public static Dictionary<string, string> LoadTranslationDictionary(string name)
	{
		var dictionary = ParseKeyValues(ReadTranslationText(name, out var sourceFile));
		// Adds the source path under a string-table key, or an empty string when nothing was
		// found. So even a missing language gives a dictionary with this one entry.
		dictionary[StringTable.Get(1845)] = sourceFile ?? string.Empty;
		return dictionary;
	}

	// Finds the newest file registered for the given name and returns its text.
	private static string ReadTranslationText(string name, out string sourceFile)
	{
		// Groups the recorded paths by trimmed file name without extension and takes the newest
		// match for the requested name. Only paths recorded by GetAvailableLanguages can be found.
		var found = translationFileDates.Keys
			.ToLookup(GetKeyFileName, path => (path, date: translationFileDates[path]))[GetKeyFileName(name)]
			.OrderByDescending(k => k.date)
			.FirstOrDefault();
		// An empty group yields the default tuple, which is how "not found" is detected.
		if (found.path == null && found.date == default(DateTime))
		{
			sourceFile = null;
			return null;
		}

		sourceFile = found.path;

		try
		{
			// A path containing the archive name refers to an entry inside that zip, as recorded
			// by GetAvailableLanguages.
			if (found.path.IndexOf(TranslationsArchive, StringComparison.OrdinalIgnoreCase) >= 0)
			{
				// The first match that exists on disk is taken as the zip file path.
				var zipName = Regex.Matches(found.path, StringTable.Get(1362) + Regex.Escape(TranslationsArchive)).OfType<Match>().Select(match => match.Value).FirstOrDefault(File.Exists);
				if (zipName != null)
				{
					using (var archive = ZipFile.OpenRead(zipName))
					{
						// Removing the zip path from the recorded key leaves the entry name.
						var translationFile = Path.GetFileName(found.path.Replace(zipName, string.Empty));
						var entry = archive.GetEntry(translationFile);
						if (entry == null)
							return null;
						string entryText;
						using (var reader = new StreamReader(entry.Open()))
							entryText = reader.ReadToEnd();
						// Cache the language file
						try
						{
							// Portable mode caches into the program's translations folder, and
							// otherwise into the data folder's.
							var targetFolder = AppLocations.ProgramFolder.Combine(TranslationsFolder);
							if (!AppMode.IsPortable())
							{
								targetFolder = AppMode.DataFolder.Combine(TranslationsFolder);
							}

							Directory.CreateDirectory(NativePath.GetPath(targetFolder));
							var cachedFile = new FileInfo(Path.Combine(NativePath.GetPath(targetFolder), entry.Name));
							// The copy is written only when it is missing or the archive entry is
							// newer. Its time is then set two seconds past the entry's time, so
							// this check skips rewriting it on later reads.
							if (!cachedFile.Exists || entry.LastWriteTime.UtcDateTime > cachedFile.LastWriteTimeUtc)
							{
								File.WriteAllText(cachedFile.FullName, entryText);
								cachedFile.LastWriteTimeUtc = entry.LastWriteTime.UtcDateTime.AddSeconds(2);
							}
						}
						catch
						{
							// ignored
						}
						// The entry text is returned even when caching it to disk failed.
						return entryText;
					}
				}
			}
			else if (File.Exists(found.path))
			{
				using (var reader = File.OpenText(found.path)) { return reader.ReadToEnd(); }
			}
		}
		catch (Exception ex)
		{
			// Read errors are logged, and the method returns null.
			ErrorLogger.LogException(ex, StringTable.Get(1846));
		}
		return null;
	}

	private static string GetKeyFileName(string path)
	{
		return Path.GetFileNameWithoutExtension(path).Trim();
	}

	/// <summary>
	/// Trim and convert non code C character tags.
	/// </summary>
	/// <param name="sb">An input string with non code C characters</param>
	/// <returns>string with C code readable tags</returns>
	private static StringBuilder DecodeEscapes(StringBuilder sb)
	{
		// Each backslash and the character after it are replaced in place by one character. An
		// unknown escape keeps its second character, so "\\n" (backslash, backslash, n) becomes
		// backslash followed by n. Because the loop moves on after the replaced character, that
		// result is not decoded again.
		for (var i = 0; i < sb.Length - 1; ++i)
		{
			// We don't check sb[sb.Length - 1] because we look at pairs starting with '\\'.
			if (sb[i] != '\\') { continue; }
			var c = sb[i + 1];
			switch (c)
			{
				case '0':
					c = '\0';
					break;
				case 'a':
					c = (char)0x07;
					break;
				case 'b':
					c = '\b';
					break;
				case 'f':
					c = (char)0x0C;
					break;
				case 'n':
					c = '\n';
					break;
				case 'r':
					c = '\r';
					break;
				case 't':
					c = '\t';
					break;
				case 'v':
					c = (char)0x0B;
					break;
				case 'x':
					var hexDigits = new StringBuilder(4);
					// Reads up to four hex digits, stopping early at a non-hex character or the
					// end of the text. "\x41Bz" becomes the character 0x41B followed by "z". A
					// "\x" with no digits leaves just "x".
					for (var j = 0; (j < 4) && i + 2 + j < sb.Length && Uri.IsHexDigit(sb[i + 2 + j]); ++j)
						hexDigits.Append(sb[i + 2 + j]);
					if (hexDigits.Length > 0)
					{
						c = (char)int.Parse(hexDigits.ToString(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
						// Removes the digits here. The backslash is removed below, and the 'x' is
						// overwritten by the decoded character.
						sb.Remove(i + 2, hexDigits.Length);
					}
					break;
			}
			// We removed the \ (single slash)
			sb.Remove(i, 1);
			sb[i] = c;
		}
		return sb;
	}

	public static void ClearLanguageCache(string lang)
	{
	}

	/// <summary>
	/// Runs its work only once. defaultTranslations is assigned before any export, so a nested call
	/// during the export returns immediately. The table is seeded with the current language code
	/// and the assembly description under string-table keys.
	/// </summary>
	private static void CacheTranslate()
	{
		if (defaultTranslations != null) { return; }
		IsLoading = true;
		defaultTranslations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { [StringTable.Get(1841)] = CurrentLanguageCode, [StringTable.Get(0)] = UpdateDialog.AssemblyDescription };
		using (var context = new TranslationContext(defaultTranslations))
		{
			Labels.ExportTexts(context);
			foreach (var item in GetLocalizables())
			{
				item.ExportControlTexts(context);
				// The main form is a live instance and must stay usable. Every other item was
				// created only for this export.
				if (!ReferenceEquals(item, MainForm.Instance))
				{
					(item as IDisposable)?.Dispose();
				}
			}
			IsLoading = false;
		}
	}

	/// <summary>
	/// A null table selects the defaults. The defaults then fill in any key the new table lacks,
	/// except keys ending with a string-table suffix, and this modifies the caller's dictionary.
	/// The language code is taken from the table, or else from a culture whose English, display or
	/// native name matches the language name. If neither gives a code, CurrentLanguageCode keeps
	/// its old value.
	/// </summary>
	public static void SetLanguage(Dictionary<string, string> newTranslationsCollection, string language)
	{
		CacheTranslate();

		if (newTranslationsCollection == null)
			newTranslationsCollection = Translations;
		if (!CoreExtensions.IsSameReference(newTranslationsCollection, Translations))
		{
			// Override translation pack items
			foreach (var kvp in Translations.Where(k => !newTranslationsCollection.ContainsKey(k.Key)))
			{
				if (!kvp.Key.EndsWith(StringTable.Get(1847)))
					newTranslationsCollection[kvp.Key] = kvp.Value;
			}
		}

		RequestedLanguage = language;
		CustomTranslations = newTranslationsCollection;

		string languageCode;
		if (!newTranslationsCollection.TryGetValue(StringTable.Get(1841), out languageCode))
		{
			var culture = CultureInfo.GetCultures(CultureTypes.AllCultures)
				.FirstOrDefault(candidate =>
					candidate.EnglishName.Equals(language, StringComparison.OrdinalIgnoreCase) ||
					candidate.DisplayName.Equals(language, StringComparison.CurrentCultureIgnoreCase) ||
					candidate.NativeName.Equals(language, StringComparison.CurrentCultureIgnoreCase));
			if (culture != null)
			{
				CurrentLanguageCode = culture.TwoLetterISOLanguageName;
			}
		}
		else
		{
			CurrentLanguageCode = StringUtil.Normalize(languageCode);
		}

		// Labels receives the table and TranslateText, which it uses to resolve individual ids.
		Labels.ApplyTranslations(newTranslationsCollection, TranslateText);

		var instance = MainForm.Instance;
		// Without a main form, only Labels is updated.
		if (instance is null)
		{
			return;
		}
		instance.ApplyTranslations(newTranslationsCollection);

		// Only child windows that currently exist are updated.
		if (instance.CriteriaWindow is not null)
			instance.CriteriaWindow.ApplyTranslations(newTranslationsCollection);
		if (instance.SettingsWindow is not null)
			instance.SettingsWindow.ApplyTranslations(newTranslationsCollection);
		if (instance.FindWindow is not null)
			instance.FindWindow.ApplyTranslations(newTranslationsCollection);
		if (instance.LogWindow is not null)
			instance.LogWindow.ApplyTranslations(newTranslationsCollection);
	}

	public static readonly string TranslationsFolder = StringTable.Get(1848);

	public static readonly string TranslationsArchive = StringTable.Get(1849);

	/// <summary>
	/// Maps each found translation file path to its last write time. Archive entries are keyed by
	/// the archive path joined with the entry name.
	/// </summary>
	private static readonly Dictionary<string, DateTime> translationFileDates = new Dictionary<string, DateTime>();
	private static readonly List<FileInfo> translationArchives = new List<FileInfo>();

	/// <summary>
	/// Both values come from the string table and stay in place until SetLanguage replaces them.
	/// </summary>
	public static string RequestedLanguage = StringTable.Get(1850);

	public static string CurrentLanguageCode = StringTable.Get(1851);

	/// <summary>
	/// Flattens the optional result to a plain string, which is the form the Labels callback needs.
	/// </summary>
	internal static string TranslateText(Dictionary<string, string> translations, string id)
	{
		return OptionalText.GetValue(TranslateWith(translations, id, null, null));
	}
}
