/*
 * Two LogEntry subclasses each hold a pair of rectangles for the object given to the base
 * constructor. One reads the base Item as an EntryGroup and the other as a ChangeEntry, using
 * "as", so each getter returns null when Item is another type. The bounds setters store any value
 * unchecked.
 */
using System.Drawing;
using System.Windows.Forms;

internal sealed class ImageRegionState : LogEntry
{
    /// <summary>
    /// Rectangle is a struct, so both bounds start as Rectangle.Empty until a setter runs.
    /// </summary>
    private Rectangle outerBounds;
    private Rectangle innerBounds;

    public EntryGroup Group
    {
        get
        {
            return Item as EntryGroup;
        }
    }

    public Rectangle OuterBounds
    {
        get
        {
            return outerBounds;
        }
        set
        {
            outerBounds = value;
        }
    }

    public Rectangle InnerBounds
    {
        get
        {
            return innerBounds;
        }
        set
        {
            innerBounds = value;
        }
    }


    public ImageRegionState(EntryGroup group)
        : base(group)
    {
    }
}

internal sealed class TextRegionState : LogEntry
{
    private Rectangle primaryBounds;
    private Rectangle secondaryBounds;

    public ChangeEntry Entry
    {
        get
        {
            return Item as ChangeEntry;
        }
    }
    public Rectangle PrimaryBounds
    {
        get
        {
            return primaryBounds;
        }
        set
        {
            primaryBounds = value;
        }
    }

    public Rectangle SecondaryBounds
    {
        get
        {
            return secondaryBounds;
        }
        set
        {
            secondaryBounds = value;
        }
    }

    public TextRegionState(ChangeEntry entry)
        : base(entry)
    {
    }

    public void ClearSecondaryBounds()
    {
        // Resets only the secondary bounds to a zero-size rectangle at the origin and leaves
        // PrimaryBounds unchanged.
        SecondaryBounds = Rectangle.Empty;
    }
}
