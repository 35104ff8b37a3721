using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// A shortcut: the Tag of a menu item (its id), the keys and the text shown in the shortcut list.
/// Two bindings with the same id and keys are equal, so Distinct drops the copies collected from
/// cloned menus.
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
        return obj is KeyBinding other && other.Id == Id && other.Shortcut == Shortcut;
    }

    public override int GetHashCode()
    {
        return (Id ?? string.Empty).GetHashCode() ^ (int)Shortcut;
    }
}
