using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
[DebuggerNonUserCode]
internal class Labels
{
    public static string About_Title = "About {0}";

    public static string About_Version = "Version {0}";

    public static string About_LicenseHeader = "License:";

    public static string About_DescriptionHeader = "Description:";

    public static string About_Computer1 = "Licensed for one computer";

    public static string About_Computer = "Licensed for {0} computers";

    public static string About_NrLicense = "Valid until {0}";

    public static string About_Current = "The license has expired";

    public static string About_WebSite = "";

    public static string About_InvalidKeyFile = "The key file is not valid.";

    public static string About_ErrorCaption = "Error";

    public static string Error = "Error";

    public static string CrashCaption = "Unexpected error";

    public static string CrashDisabledText = "An unexpected error occurred.";

    public static string CrashMessageFormat = "An unexpected error occurred:\n{0}";

    public static string Pause = "Pause";

    public static string PauseHint = "Pause or resume the search";

    public static string Stop = "Stop";

    public static string StopHint = "Stop the search";

    public static string CrashContinuePrompt = "Do you want to send an error report?";

    public static string Bytes = "bytes";

    public static string KiB = "KiB";

    public static string MiB = "MiB";

    public static string GiB = "GiB";

    public static string Loading = "Loading...";

    public static string Downloading = "Downloading...";

    public static string CurrentlyAvailable = "Version {0} is available";

    public static string NoNewVersion = "You are using the latest version.";

    public static string NewVersionPrompt = "A new version of {0} is available: {1}\nDo you want to download and install it?";

    public static string UpdateFileNotFound = "The update file was not found.";

    public static string UpdateTitleFormat = "Update to version {0}";

    public static string UnitOption1 = "Bytes";

    public static string UnitOption2 = "KB";

    public static string UnitOption3 = "MB";

    public static string UnitOption4 = "GB";

    public static string SelectOption1 = "Option 1";

    public static string SelectOption2 = "Option 2";

    public static string SelectOption3 = "Option 3";

    public static string SelectOption4 = "Option 4";

    public static string PathToolTip = "Path";

    public static string Row = "Row";

    public static string ExpandOrCollapseGroup = "Expand or collapse the group";

    public static string SelectAllInSameGroup = "Select all in the same group";

    public static string DisplayCurrentRow = "Display the current row";

    public static string HideCurrentRow = "Hide the current row";

    public static string SelectCurrentRow = "Select the current row";

    public static string DisplayHardlinkList = "Display the hard link list";

    public static string DoubleClickToOpenDirectory = "Double-click to open the directory";

    public static string DoubleClickToEditDateTime = "Double-click to edit the date and time";

    public static string ColumnResizePossible = "Drag to resize the column";

    public static string ClickToSort = "Click to sort";

    public static string ClickToSetupFilter = "Click to set up the filter";

    public static string TargetFormat = "Target {0}";

    public static string ExcludeFormat = "Exclude {0}";

    public static string ErrorCannotUse = "(cannot be used)";

    public static string InvalidProfileName = "The name is not valid.";

    public static string Frames = "Frames: {0}";

    public static string Lines = "Lines: {0}";

    public static string Calls = "Calls: {0}";

    public static string Errors = "Errors: {0}";

    public static string Warnings = "Warnings: {0}";

    public static string Messages = "Messages: {0}";

    public static string Skipped = "Skipped: {0}";

    public static string Dropped = "Dropped: {0}";

    public static string Sent = "Sent: {0}";

    public static string Received = "Received: {0}";

    public static string Stored = "Stored: {0}";

    public static string Cached = "Cached: {0}";

    public static string SampledComparison = "Sampled comparison of {0} and {1} ({2})";

    public static string TagResult_Artists = "Artists";

    public static string TagResult_Title = "Title";

    public static string TagResult_Album = "Album";

    public static string TagResult_Year = "Year";

    public static string TagResult_Comment = "Comment";

    public static string TagResult_Genre = "Genre";

    public static string TagResult_Track = "Track";

    public static string TagResult_Copyright = "Copyright";

    public static string TagResult_Tag = "Tag";

    public static string TagResult_Make = "Make";

    public static string TagResult_Model = "Model";

    public static string TagResult_Software = "Software";

    public static string TagResult_DateTime = "Date/Time";

    public static string TagResult_Creator = "Creator";

    public static string TagResult_FocalLength = "Focal length";

    public static string TagResult_FNumber = "F-number";

    public static string TagResult_ExposureTime = "Exposure time";

    public static string TagResult_ISOSpeedRatings = "ISO speed ratings";

    public static string TagResult_Keywords = "Keywords";

    public static string TagResult_Rating = "Rating";

    public static string mbl = "(root)";

    public static string mbw = "more";

    public static string meb = "Description: {0}";

    public static string mcy = "Read-only";

    public static string mjn = "hashed";

    public static string mig = "The file is too large.";

    public static string mdb = "Delete {0} checked files?";

    public static string mpl = "Delete checked files";

    public static string mdc = "Delete {0} marked files?";

    public static string mpm = "Delete marked files";

    public static string mib = "Apply the options to {0}?";

    public static string mkq = "Apply options";

    public static string mku = "Use the second option";

    public static string mkv = "The second option can be changed later.";

    public static string mic = "Use the first option";

    public static string mid = "This option requires a higher edition.";

    public static string mds = "Update";

    public static string mdu = "Version {0} is available.";

    public static string mdv = "What's new:";

    public static string mdw = "Do you want to download and install it now?";

    public static string mdf = "Duplicates {0:yyyy-MM-dd HH-mm-ss}";

    public static string mhp = "The pattern '{0}' is unknown.";

    public static string mhq = "Known patterns: {0}";

    public static string mhr = "Do you want to continue?";

    public static string mie = "The advanced mode needs a license key.";

    public static string min = "Secondary options:";

    public static string mio = "Primary options:";

    public static string mmj = "Select all in {0}";

    public static string mmg = "Select all in {0} and its subfolders";

    public static string mni = "Unselect all in {0}";

    public static string mng = "Unselect all in {0} and its subfolders";

    public static string moe = "Mark all in {0}";

    public static string mjl = "{0} second";

    public static string mjm = "{0} seconds";

    public static string mjj = "1 minute";

    public static string mjk = "{0} minutes";

    public static string mjh = "1 hour";

    public static string mji = "{0} hours";

    public static string mjg = "Remaining: {0}";

    public static string mfi = "Every file of this group is selected:";

    public static string mfk = "Do you want to keep all of them?";

    public static string mfl = "Apply to all groups";

    public static string mfm = "Move the files to the trash";

    public static string mfn = "Files moved to the trash can be restored from there.";

    public static string mko = "Remove";

    public static string mkm = "Delete";

    public static string mcl = "{0} files will be processed";

    public static string mcm = "Clear the results ({0})?";

    public static string mcn = "Clear the list ({0})?";

    public static string mpj = "Clear results";

    public static string mpk = "Clear list";

    public static string mec = "Also clear the settings";

    public static string med = "";

    private static ResourceManager resourceManager;

    private static CultureInfo resourceCulture;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static ResourceManager ResourceManager
    {
        get
        {
            if (object.ReferenceEquals(resourceManager, null))
            {
                resourceManager = new ResourceManager(StringTable.Get(1609), typeof(Labels).Assembly);
            }
            return resourceManager;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static CultureInfo Culture
    {
        get
        {
            return resourceCulture;
        }
        set
        {
            resourceCulture = value;
        }
    }

    internal static byte[] BinaryData => (byte[])ResourceManager.GetObject(StringTable.Get(1610), resourceCulture);

    internal Labels()
    {
    }

    internal static void ExportTexts(TranslationContext context)
    {
        foreach (FieldInfo field in typeof(Labels).GetFields(BindingFlags.Public | BindingFlags.Static))
        {
            context.AddText(field.Name, (string)field.GetValue(null));
        }
    }

    internal static void ApplyTranslations(Dictionary<string, string> translations, Func<Dictionary<string, string>, string, string> translate)
    {
        foreach (FieldInfo field in typeof(Labels).GetFields(BindingFlags.Public | BindingFlags.Static))
        {
            string text = translate(translations, field.Name);
            if (StringUtil.HasText(text))
            {
                field.SetValue(null, text);
            }
        }
    }
}
