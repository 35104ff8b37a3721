/*
 * Finds the part of a media or image file that matters for duplicate comparison: a byte range plus
 * a text rendering of its tags, read through TagLib from a path on disk or from an archive entry's
 * stream. GetPayloadLength drives the work lazily, first falling back to the whole file size, then
 * letting ReadSizeAndContent narrow the range when the invariant region, or the longest region
 * from ChunkReader.JpegExifPixels, covers more than half the file. BuildTagText recurses through
 * combined tags into Tag2Text or View2Text. CopyFrom moves results between IHashState holders, and
 * ParentChainExtensions walks a category's ancestors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TagLib;

// duplicate relevant file query
public sealed class TrackTagInfo : IHashState
{
    // largest file size that is read into memory for tag finding
    private const int MaxStreamLength = 104857600;

    /// <summary>
    /// The scanned file or archive entry; every name, location and size property reads through it.
    /// </summary>
    private readonly ChangeEntry _entry;
    // length of file stream in bytes
    private long _dataSize = -1;
    // start byte of file stream in file bytes
    private long _dataOffset;
    // text in substance (text or Exif)
    private string _tagText = string.Empty;
    // file properties
    private Properties _properties;
    // MimeType
    private string _mimeType = string.Empty;
    /// <summary>
    /// These three values are set from outside and are not used by the reading code here; CopyFrom
    /// carries the first two across.
    /// </summary>
    private FileHash _extraData;
    private int _priority;
    private int _hashGroup;

    public ChangeEntry Source => _entry;
    // length of the duplicate relevant data
    public long PayloadLength
    {
        get => _dataSize;
        private set => _dataSize = value;
    }
    // offset of the duplicate relevant data
    public long PayloadStart
    {
        get => _dataOffset;
        private set => _dataOffset = value;
    }
    // stream text
    public string TagText
    {
        get => _tagText;
        private set => _tagText = value;
    }
    public Properties MediaProperties
    {
        get => _properties;
        private set => _properties = value;
    }
    // Mime type
    public string MimeType
    {
        get => _mimeType;
        private set => _mimeType = value;
    }
    public FileHash ExtraData
    {
        get => _extraData;
        set => _extraData = value;
    }
    public int Priority
    {
        get => _priority;
        set => _priority = value;
    }
    public int HashGroup
    {
        get => _hashGroup;
        set => _hashGroup = value;
    }

    public string FileName => _entry.Name;

    public string FolderPath => _entry.ParentDirectory.ToString();

    public Category Owner => _entry.ParentDirectory;

    public NativePath Location => _entry.NativeFullPath;

    public long FileSize => _entry.Size;

    public bool IsStreamBased => _entry.HasInternalStream;

    public TrackTagInfo(ChangeEntry fileInfo) => _entry = fileInfo;

    /// <summary>
    /// A PayloadLength of -1 means not yet read, so later calls return the cached value unless
    /// forceFetch is set. Before reading, the length falls back to the whole file size, so a failed
    /// or unsupported read still leaves a usable, cached length.
    /// </summary>
    public long GetPayloadLength(bool forceFetch = false)
    {
        if (!forceFetch && PayloadLength >= 0)
        {
            return PayloadLength;
        }

        // On a first call for a 10,000 byte file whose invariant region spans bytes 200 to 9,800,
        // the result is start 200 and length 9,600; a region of only 3,000 bytes leaves length
        // 10,000 and start 0.
        PayloadLength = _entry.Size;
        TryQueryFileSizeAndContent();
        return PayloadLength;
    }

    /// <summary>
    /// Entries on disk are opened by path; archive entries are opened as a stream, and only when
    /// their size is within MaxStreamLength. Entries with an internal stream that are not
    /// ArchiveEntry instances are left untouched. A corrupt file is logged as a warning and any
    /// other exception as an error; either way the fallback length set by the caller remains.
    /// </summary>
    private void TryQueryFileSizeAndContent()
    {
        try
        {
            if (_entry.HasInternalStream == false)
            {
                // This read-only handle always must be disposed right away!
                using (var tagFile = TagFile.CreateFromPath(NativePath.GetPath(_entry.NativeFullPath), true))
                {
                    // The finally disposes the read stream even when reading throws, before the
                    // using block disposes the tag file itself.
                    try { ReadSizeAndContent(tagFile); }
                    finally { tagFile.FileAbstraction.ReadStream?.Dispose(); }
                }
            }
            else if (_entry is ArchiveEntry archiveEntry)
            {
                if (FileSize <= MaxStreamLength)
                {
                    using (var dataStream = archiveEntry.OpenStream(MaxStreamLength))
                    {
                        // When OpenStream returns null, nothing is read and the fallback length
                        // stays.
                        if (dataStream != null)
                        {
                            try
                            {
                                using (var tagFile = TagFile.CreateFromStream(dataStream, FileName, true))
                                {
                                    ReadSizeAndContent(tagFile);
                                }
                            }
                            finally
                            {
                                dataStream.Close();
                            }
                        }
                    }
                }
            }
        }
        catch (TagLib.CorruptFileException e)
        {
            ErrorLogger.Warn<ChangeEntry, string>(StringTable.Get(1354), _entry, e.Message);
        }
        catch (Exception e)
        {
            ErrorLogger.Error(e, StringTable.Get(1355) + _entry + StringTable.Get(1256));
        }
    }

    /// <summary>
    /// When the tag library reports an invariant region, that region becomes the payload if it
    /// covers more than half the file. Otherwise the file is handled only if its MIME type equals
    /// StringTable.Get(1329) or its tag is a CombinedImageTag, and its payload is searched through
    /// ChunkReader.JpegExifPixels. Tag text, properties and MIME type are taken in both paths.
    /// </summary>
    private void ReadSizeAndContent(TagLib.File tagFile)
    {
        if (tagFile != null && tagFile.InvariantStartPosition >= 0 && tagFile.InvariantEndPosition > 0)
        {
            // Length is duplicate relevant when it is big enough in comparison with the file size
            var invariantLength = tagFile.InvariantEndPosition - tagFile.InvariantStartPosition;
            // The halving uses integer division: for a 9 byte file the threshold is 4, so a length
            // of 5 qualifies and 4 does not; at or below half, the caller's range stays unchanged.
            if (invariantLength > _entry.Size / 2)
            {
                PayloadStart = tagFile.InvariantStartPosition;
                PayloadLength = invariantLength;
            }

            // duplicate relevant text content
            TagText = BuildTagText(tagFile.Tag);
            MediaProperties = tagFile.Properties;
            MimeType = tagFile.MimeType;
        }
        // Only files with image tags are supported when finding tags failed - but better so, than nothing.
        else if (tagFile.MimeType == StringTable.Get(1329) || tagFile.Tag is TagLib.Image.CombinedImageTag)
        {
            TagText = BuildTagText(tagFile.Tag);
            MediaProperties = tagFile.Properties;
            MimeType = tagFile.MimeType;
            if (tagFile.FileAbstraction?.ReadStream?.CanRead == true)
            {
                // Rewinding makes the region scan start at byte 0 wherever tag parsing left the
                // stream.
                tagFile.FileAbstraction.ReadStream.Position = 0;
                var regions = ChunkReader.JpegExifPixels(tagFile.FileAbstraction.ReadStream);
                if (regions.Count > 0)
                {
                    // The longest region wins, and it replaces the range only under the same
                    // more-than-half rule.
                    var largest = regions.OrderByDescending(region => region.Length).First();
                    if (largest.Length > _entry.Size / 2)
                    {
                        PayloadStart = largest.Offset;
                        PayloadLength = largest.Length;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A null tag or an empty combined tag gives an empty string, and a combined tag with one
    /// member returns that member's text directly. With several members, each is rendered
    /// recursively and the texts that pass IsFill are joined.
    /// </summary>
    public static string BuildTagText(TagLib.Tag tag)
    {
        if (tag == null)
        {
            return string.Empty;
        }

        var combinedTag = tag as CombinedTag;
        if (combinedTag != null)
        {
            if (combinedTag.Tags.Length == 0)
            {
                return string.Empty;
            }
            else if (combinedTag.Tags.Length == 1)
            {
                return BuildTagText(combinedTag.Tags[0]);
            }

            var builder = new System.Text.StringBuilder();
            foreach (var subTag in combinedTag.Tags)
            {
                var subTagText = BuildTagText(subTag);
                if (StringUtil.IsFill(subTagText))
                {
                    // The extra newline goes only before the second and later texts: for sub-texts
                    // A and B the builder holds A, newline, newline, B, newline, and TrimEnd
                    // leaves A and B separated by one blank line.
                    if (builder.Length > 0)
                    {
                        builder.AppendLine();
                    }
                    builder.AppendLine(subTagText);
                }
            }

            return builder.ToString().TrimEnd();
        }
        else if (tag is TagLib.Image.CombinedImageTag)
        {
            var builder = new System.Text.StringBuilder();
            return View2Text((TagLib.Image.CombinedImageTag)tag, builder).ToString().TrimEnd();
        }

        return Tag2Text(tag);
    }

    /// <summary>
    /// Writes one line per filled field, mostly through the format from StringTable.Get(1356) with
    /// a label and a value. A header naming the tag type is prepended only when at least one line
    /// was written, so a tag without usable fields gives an empty string.
    /// </summary>
    private static string Tag2Text(TagLib.Tag tag)
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        var sb = new System.Text.StringBuilder();
        var artists = tag.JoinedPerformers;
        // Performers take precedence; album artists stand in only when no performer is set.
        if (artists.IsEmpty())
        {
            artists = tag.JoinedAlbumArtists;
        }
        if (artists.IsFill())
        {
            sb.AppendFormatLineProvider(culture, StringTable.Get(1356), Labels.TagResult_Artists, artists);
        }
        var albumArtists = StringUtil.JoinAll(tag.AlbumArtists, StringTable.Get(1220));
        // The album artist line is skipped when its text equals the artist line already written.
        if (albumArtists.IsFill() && albumArtists != artists)
        {
            sb.AppendFormatLineProvider(culture, StringTable.Get(1356), Labels.TagResult_Artists, albumArtists);
        }
        if (tag.Title.IsFill())
        {
            sb.AppendFormatLineProvider(culture, StringTable.Get(1356), Labels.TagResult_Title, tag.Title);
        }
        if (tag.Album.IsFill())
        {
            sb.AppendFormatLineProvider(culture, StringTable.Get(1356), Labels.TagResult_Album, tag.Album);
        }
        // Years of 1900 or earlier, including the unset value 0, are left out.
        if (tag.Year > 1900)
        {
            sb.AppendFormatLineProvider(culture, StringTable.Get(1356), Labels.TagResult_Year, tag.Year);
        }
        if (tag.Comment.IsFill())
        {
            sb.AppendFormatLineProvider(culture, StringTable.Get(1356), Labels.TagResult_Comment, tag.Comment);
        }
        var genres = tag.JoinedGenres;
        if (genres.IsFill())
        {
            sb.AppendFormatLineProvider(culture, StringTable.Get(1356), Labels.TagResult_Genre, genres);
        }
        // The format gets its second part only when TrackCount is above 0, while Track and
        // TrackCount are passed as arguments either way.
        if (tag.Track > 0)
        {
            var trackCountFormat = Labels.TagResult_Track + StringTable.Get(1357);
            if (tag.TrackCount > 0)
            {
                trackCountFormat += StringTable.Get(1358);
            }
            sb.AppendFormatLineProvider(culture, trackCountFormat, tag.Track, tag.TrackCount);
        }
        if (tag.Copyright.IsFill())
        {
            sb.AppendFormatLineProvider(culture, StringTable.Get(1356), Labels.TagResult_Copyright, tag.Copyright);
        }
        if (sb.Length > 0)
        {
            var tagType = tag.TagTypes.ToString();
            // Only a value exactly equal to Apple gets the prefix; a combined flags value that
            // includes Apple does not.
            if (tag.TagTypes == TagTypes.Apple)
            {
                tagType = StringTable.Get(1359) + tagType;
            }
            var dataTag = Labels.TagResult_Tag + " " + tagType + Environment.NewLine;
            sb.Insert(0, dataTag);
        }

        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// Appends one line per set image field to the given builder and returns that same builder;
    /// null or unfilled fields are skipped.
    /// </summary>
    private static System.Text.StringBuilder View2Text(TagLib.Image.ImageTag imageTag, System.Text.StringBuilder builder)
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        if (imageTag.Title.IsFill())
        {
            builder.AppendFormatLineProvider(culture, StringTable.Get(1356), Labels.TagResult_Title, imageTag.Title);
        }
        if (imageTag.Make.IsFill())
        {
            builder.AppendFormatLineProvider(culture, StringTable.Get(1356), Labels.TagResult_Make, imageTag.Make);
        }
        if (imageTag.Model.IsFill())
        {
            builder.AppendFormatLineProvider(culture, StringTable.Get(1356), Labels.TagResult_Model, imageTag.Model);
        }
        if (imageTag.Software.IsFill())
        {
            builder.AppendFormatLineProvider(culture, StringTable.Get(1356), Labels.TagResult_Software, imageTag.Software);
        }
        if (imageTag.DateTime != null)
        {
            builder.AppendFormatLineProvider(culture, StringTable.Get(1356), Labels.TagResult_DateTime, imageTag.DateTime.Value);
        }
        if (imageTag.Creator.IsFill())
        {
            builder.AppendFormatLineProvider(culture, StringTable.Get(1356), Labels.TagResult_Creator, imageTag.Creator);
        }
        if (imageTag.FocalLength != null)
        {
            builder.AppendFormatLineProvider(culture, StringTable.Get(1356), Labels.TagResult_FocalLength, imageTag.FocalLength.Value);
        }
        if (imageTag.FNumber != null)
        {
            builder.AppendFormatLineProvider(culture, StringTable.Get(1356), Labels.TagResult_FNumber, imageTag.FNumber.Value);
        }
        // The positive check avoids a division by zero; exposure is passed as its reciprocal, so
        // 0.004 seconds gives 250.
        if (imageTag.ExposureTime != null && imageTag.ExposureTime > 0.0)
        {
            var exposureDenominator = (1.0 / (double)imageTag.ExposureTime);
            builder.AppendFormatLineProvider(culture, StringTable.Get(1360), Labels.TagResult_ExposureTime, exposureDenominator);
        }
        if (imageTag.ISOSpeedRatings != null)
        {
            builder.Append(Labels.TagResult_ISOSpeedRatings);
            builder.AppendFormatLineProvider(culture, StringTable.Get(1357), imageTag.ISOSpeedRatings.Value);
        }
        if (imageTag.Keywords?.Length > 0)
        {
            builder.AppendFormatLineProvider(culture, StringTable.Get(1356), Labels.TagResult_Keywords, StringUtil.JoinAll(imageTag.Keywords, ","));
        }
        if (imageTag.Rating != null)
        {
            builder.AppendFormatLineProvider(culture, StringTable.Get(1356), Labels.TagResult_Rating, imageTag.Rating.Value);
        }
        if (imageTag.Copyright.IsFill())
        {
            builder.AppendFormatLineProvider(culture, StringTable.Get(1356), Labels.TagResult_Copyright, imageTag.Copyright);
        }

        if (imageTag.Comment.IsFill())
        {
            builder.AppendFormatLineProvider(culture, StringTable.Get(1356), Labels.TagResult_Comment, imageTag.Comment);
        }

        return builder;
    }

    /// <summary>
    /// Copies the payload range, the tag data and the two settable values; HashGroup and the
    /// underlying entry keep their current values.
    /// </summary>
    public void CopyFrom(IHashState file)
    {
        PayloadLength = file.PayloadLength;
        PayloadStart = file.PayloadStart;
        TagText = file.TagText;
        MediaProperties = file.MediaProperties;
        MimeType = file.MimeType;
        ExtraData = file.ExtraData;
        Priority = file.Priority;
    }
}

public static class ParentChainExtensions
{
    // enumerates the parents of a category, nearest first
    public static IEnumerable<Category> EnumerateChain(this Category category)
    {
        // The parameter is replaced by its parent before each yield, so the starting category is
        // never returned; a null category or one without a parent yields nothing.
        while ((category = category?.Parent) is not null)
        {
            yield return category;
        }
    }
}
