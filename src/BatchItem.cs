/*
 * Describes a file by name, parent category and size, and stores a symlink flag in the sign bit of
 * the size field.
 */
using System;

public sealed class BatchItem : IEquatable<BatchItem>
{
    private readonly long size;

    private readonly string name;
    private readonly Category parent;

    public string Name { get { return name; } }

    public Category Parent { get { return parent; } }

    /// <summary>
    /// Masking with long.MaxValue clears the sign bit: a 100-byte symlink is stored as
    /// long.MinValue | 100 and reads back as 100.
    /// </summary>
    public long Size { get { return (size & (long.MaxValue)); } }

    public bool IsSymlink { get { return size < 0; } }

    public BatchItem(string name, Category parent, long size, bool isSymlink = false)
    {
        this.name = name;
        this.parent = parent;
        // A negative size argument already has the sign bit set, so it reads back as a symlink.
        this.size = (isSymlink ? long.MinValue : 0) | size;
    }

    public override string ToString()
    {
        return string.Format("{0}, {1}: {2}, {3}: {4}", Parent.Child(Name), "Size", Size, "IsSymlink", IsSymlink);
    }

    public bool Equals(BatchItem other)
    {
        if (other == null)
            return false;
        if (this == other)
            return true;
        // Compares the masked Size, so the symlink flag takes no part in equality or in the hash.
        return (Size == other.Size) && (Name == other.Name) && (Parent.Equals(other.Parent));
    }

    public override bool Equals(object obj)
    {
        return (object.ReferenceEquals(this, obj) || (obj is BatchItem other && Equals(other)));
    }

    public override int GetHashCode()
    {
        return (((Name.GetHashCode() * 397) ^ Parent.GetHashCode()) * 397) ^ Size.GetHashCode();
    }
}
