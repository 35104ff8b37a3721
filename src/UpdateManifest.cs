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
    public PackageRecord[] Files2 { get; private set; }

    public UpdateManifest()
    {
        // Start empty so ToString can loop over Files2 without a null check.
        Files2 = new PackageRecord[0];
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
        // Entries that parse to null are dropped, so Files2 never holds null.
        V.Files2 = Parent.Elements("file").Select(m => PackageRecord.FromXml(m)).Where(n => n != null).ToArray();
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
        foreach (var file in Files2)
        {
            b.AppendLine($"File = {file}");
        }
        return b.ToString();
    }
}
