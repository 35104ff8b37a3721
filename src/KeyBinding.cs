using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// A shortcut: the Tag of a menu item (its id), the keys and the text shown in the shortcut list.
/// Two bindings with the same id are equal, so Distinct keeps one binding per command (the first
/// collected) and the list can be turned into a dictionary by id (MainForm.ApplyShortcuts).
/// </summary>
internal sealed class KeyBinding
{
    public KeyBinding(string id, Keys shortcut, string description)
    {
        Id = id;
        Shortcut = shortcut;
        Description = description;
    }

    public string Id { get; }

    public Keys Shortcut { get; set; }

    public string Description { get; set; }

    public string CommandTag => Id;

    public Keys Keys => Shortcut;

    public string ShortcutText => TypeDescriptor.GetConverter(typeof(Keys)).ConvertToString(Shortcut);

    public override bool Equals(object obj)
    {
        return obj is KeyBinding other && other.Id == Id;
    }

    public override int GetHashCode()
    {
        return (Id ?? string.Empty).GetHashCode();
    }
}
