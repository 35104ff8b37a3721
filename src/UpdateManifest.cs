using System.Linq;
using System.Xml.Linq;

/// <summary>
/// Update XML version object.
/// </summary>
public sealed class UpdateManifest
{
    /// <summary>
    /// Gets the version data of the embedded ZIP package
    /// </summary>
    public PackageRecord ZipPackageUpdate { get; private set; }
    /// <summary>
    /// Gets the version data of the embedded Installer
    /// </summary>
    public PackageRecord InstallerUpdate { get; private set; }
    /// <summary>
    /// Gets all files that require updates or deletion
    /// </summary>
    public PackageRecord[] Records { get; private set; }

    public UpdateManifest()
    {
        // Start empty so ToString can loop over Records without a null check.
        Records = new PackageRecord[0];
    }

    public static UpdateManifest FromXml(XElement parent)
    {
        if (parent == null)
        {
            // A missing parent yields no manifest at all, not an empty one.
            return null;
        }
        UpdateManifest manifest = new UpdateManifest();
        // Element returns null for an absent tag, so zip and exe are optional.
        manifest.ZipPackageUpdate = PackageRecord.FromXml(parent.Element("zip"));
        manifest.InstallerUpdate = PackageRecord.FromXml(parent.Element("exe"));
        // Entries that parse to null are dropped, so Records never holds null.
        manifest.Records = parent.Elements("file").Select(element => PackageRecord.FromXml(element)).Where(record => record != null).ToArray();
        return manifest;
    }

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        if (ZipPackageUpdate != null)
        {
            builder.AppendLine($"{nameof(ZipPackageUpdate)} = {ZipPackageUpdate}");
        }
        if (InstallerUpdate != null)
        {
            builder.AppendLine($"{nameof(InstallerUpdate)} = {InstallerUpdate}");
        }
        foreach (var file in Records)
        {
            builder.AppendLine($"File = {file}");
        }
        return builder.ToString();
    }
}
