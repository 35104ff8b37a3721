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

    public static UpdateManifest FromXml(XElement Parent)
    {
        if (Parent == null)
        {
            // A missing parent yields no manifest at all, not an empty one.
            return null;
        }
        UpdateManifest V = new UpdateManifest();
        // Element returns null for an absent tag, so zip and exe are optional.
        V.ZipPackageUpdate = PackageRecord.FromXml(Parent.Element("zip"));
        V.InstallerUpdate = PackageRecord.FromXml(Parent.Element("exe"));
        // Entries that parse to null are dropped, so Records never holds null.
        V.Records = Parent.Elements("file").Select(m => PackageRecord.FromXml(m)).Where(n => n != null).ToArray();
        return V;
    }

    public override string ToString()
    {
        var b = new System.Text.StringBuilder();
        if (ZipPackageUpdate != null)
        {
            b.AppendLine($"{nameof(ZipPackageUpdate)} = {ZipPackageUpdate}");
        }
        if (InstallerUpdate != null)
        {
            b.AppendLine($"{nameof(InstallerUpdate)} = {InstallerUpdate}");
        }
        foreach (var file in Records)
        {
            b.AppendLine($"File = {file}");
        }
        return b.ToString();
    }
}
