using System;
using System.Collections.Generic;
using System.Linq;
using TagLib;

// duplicate relevant file query
public sealed class TrackTagInfo : IHashState
{
    // largest file size that is read into memory for tag finding
    private const int MaxStreamLength = 104857600;

    private readonly ChangeEntry _localFileInfo;
    // length of file stream in bytes
    private long _dataSize = -1;
    // start byte of file stream in file bytes
    private long _dataOffset;
    // text in substance (text or Exif)
    private string _imageText = string.Empty;
    // file properties
    private Properties _properties;
    // MimeType
    private string _type = string.Empty;
    private FileHash _extraData;
    private int _priority;
    private int _hashGroup;

    public ChangeEntry Source => _localFileInfo;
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
        get => _imageText;
        private set => _imageText = value;
    }
    public Properties MediaProperties
    {
        get => _properties;
        private set => _properties = value;
    }
    // Mime type
    public string MimeType
    {
        get => _type;
        private set => _type = value;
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

    public string FileName => _localFileInfo.Name;

    public string FolderPath => _localFileInfo.ParentDirectory.ToString();

    public Category Owner => _localFileInfo.ParentDirectory;

    public NativePath Location => _localFileInfo.NativeFullPath;

    public long FileSize => _localFileInfo.Size;

    public bool IsStreamBased => _localFileInfo.HasInternalStream;

    public TrackTagInfo(ChangeEntry fileInfo) => _localFileInfo = fileInfo;

    public long GetPayloadLength(bool forceFetch = false)
    {
        if (!forceFetch && PayloadLength >= 0)
        {
            return PayloadLength;
        }

        PayloadLength = _localFileInfo.Size;
        TryQueryFileSizeAndContent();
        return PayloadLength;
    }

    private void TryQueryFileSizeAndContent()
    {
        try
        {
            if (_localFileInfo.HasInternalStream == false)
            {
                // This read-only handle always must be disposed right away!
                using (var localTag = TagFile.CreateFromPath(NativePath.GetPath(_localFileInfo.NativeFullPath), true))
                {
                    try { SizeAndContent(localTag); }
                    finally { localTag.FileAbstraction.ReadStream?.Dispose(); }
                }
            }
            else if (_localFileInfo is ArchiveEntry archiveEntry)
            {
                if (FileSize <= MaxStreamLength)
                {
                    using (var dataStream = archiveEntry.OpenStream(MaxStreamLength))
                    {
                        if (dataStream != null)
                        {
                            try
                            {
                                using (var localTag = TagFile.CreateFromStream(dataStream, FileName, true))
                                {
                                    SizeAndContent(localTag);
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
            ErrorLogger.Warn<ChangeEntry, string>(StringTable.Get(1354), _localFileInfo, e.Message);
        }
        catch (Exception e)
        {
            ErrorLogger.Error(e, StringTable.Get(1355) + _localFileInfo + StringTable.Get(1256));
        }
    }

    private void SizeAndContent(TagLib.File localTag)
    {
        if (localTag != null && localTag.InvariantStartPosition >= 0 && localTag.InvariantEndPosition > 0)
        {
            // Length is duplicate relevant when it is big enough in comparison with the file size
            var e = localTag.InvariantEndPosition - localTag.InvariantStartPosition;
            if (e > _localFileInfo.Size / 2)
            {
                PayloadStart = localTag.InvariantStartPosition;
                PayloadLength = e;
            }

            // duplicate relevant text content
            TagText = BuildTagText(localTag.Tag);
            MediaProperties = localTag.Properties;
            MimeType = localTag.MimeType;
        }
        // Only files with image tags are supported when finding tags failed - but better so, than nothing.
        else if (localTag.MimeType == StringTable.Get(1329) || localTag.Tag is TagLib.Image.CombinedImageTag)
        {
            TagText = BuildTagText(localTag.Tag);
            MediaProperties = localTag.Properties;
            MimeType = localTag.MimeType;
            if (localTag.FileAbstraction?.ReadStream?.CanRead == true)
            {
                localTag.FileAbstraction.ReadStream.Position = 0;
                var exifs = ChunkReader.JpegExifPixels(localTag.FileAbstraction.ReadStream);
                if (exifs.Count > 0)
                {
                    var f = exifs.OrderByDescending(s => s.Length).First();
                    if (f.Length > _localFileInfo.Size / 2)
                    {
                        PayloadStart = f.Offset;
                        PayloadLength = f.Length;
                    }
                }
            }
        }
    }

    public static string BuildTagText(TagLib.Tag tagToView)
    {
        if (tagToView == null)
        {
            return string.Empty;
        }

        var localCombinedTag = tagToView as CombinedTag;
        if (localCombinedTag != null)
        {
            if (localCombinedTag.Tags.Length == 0)
            {
                return string.Empty;
            }
            else if (localCombinedTag.Tags.Length == 1)
            {
                return BuildTagText(localCombinedTag.Tags[0]);
            }

            var localStringBuilderStack = new System.Text.StringBuilder();
            foreach (var subTag in localCombinedTag.Tags)
            {
                var localStringRes = BuildTagText(subTag);
                if (StringUtil.IsFill(localStringRes))
                {
                    if (localStringBuilderStack.Length > 0)
                    {
                        localStringBuilderStack.AppendLine();
                    }
                    localStringBuilderStack.AppendLine(localStringRes);
                }
            }

            return localStringBuilderStack.ToString().TrimEnd();
        }
        else if (tagToView is TagLib.Image.CombinedImageTag)
        {
            var edata = new System.Text.StringBuilder();
            return View2Text((TagLib.Image.CombinedImageTag)tagToView, edata).ToString().TrimEnd();
        }

        return Tag2Text(tagToView);
    }

    private static string Tag2Text(TagLib.Tag arg0)
    {
        var _ = System.Globalization.CultureInfo.CurrentCulture;
        var sb = new System.Text.StringBuilder();
        var artists = arg0.JoinedPerformers;
        if (artists.IsEmpty())
        {
            artists = arg0.JoinedAlbumArtists;
        }
        if (artists.IsFill())
        {
            sb.AppendFormatLineProvider(_, StringTable.Get(1356), Labels.TagResult_Artists, artists);
        }
        var maybeAllArtists = StringUtil.JoinAll(arg0.AlbumArtists, StringTable.Get(1220));
        if (maybeAllArtists.IsFill() && maybeAllArtists != artists)
        {
            sb.AppendFormatLineProvider(_, StringTable.Get(1356), Labels.TagResult_Artists, maybeAllArtists);
        }
        if (arg0.Title.IsFill())
        {
            sb.AppendFormatLineProvider(_, StringTable.Get(1356), Labels.TagResult_Title, arg0.Title);
        }
        if (arg0.Album.IsFill())
        {
            sb.AppendFormatLineProvider(_, StringTable.Get(1356), Labels.TagResult_Album, arg0.Album);
        }
        if (arg0.Year > 1900)
        {
            sb.AppendFormatLineProvider(_, StringTable.Get(1356), Labels.TagResult_Year, arg0.Year);
        }
        if (arg0.Comment.IsFill())
        {
            sb.AppendFormatLineProvider(_, StringTable.Get(1356), Labels.TagResult_Comment, arg0.Comment);
        }
        var maybeMultipleGenres = arg0.JoinedGenres;
        if (maybeMultipleGenres.IsFill())
        {
            sb.AppendFormatLineProvider(_, StringTable.Get(1356), Labels.TagResult_Genre, maybeMultipleGenres);
        }
        if (arg0.Track > 0)
        {
            var trackCountFormat = Labels.TagResult_Track + StringTable.Get(1357);
            if (arg0.TrackCount > 0)
            {
                trackCountFormat += StringTable.Get(1358);
            }
            sb.AppendFormatLineProvider(_, trackCountFormat, arg0.Track, arg0.TrackCount);
        }
        if (arg0.Copyright.IsFill())
        {
            sb.AppendFormatLineProvider(_, StringTable.Get(1356), Labels.TagResult_Copyright, arg0.Copyright);
        }
        if (sb.Length > 0)
        {
            var tagType = arg0.TagTypes.ToString();
            if (arg0.TagTypes == TagTypes.Apple)
            {
                tagType = StringTable.Get(1359) + tagType;
            }
            var dataTag = Labels.TagResult_Tag + " " + tagType + Environment.NewLine;
            sb.Insert(0, dataTag);
        }

        return sb.ToString().TrimEnd();
    }

    private static System.Text.StringBuilder View2Text(TagLib.Image.ImageTag arg0, System.Text.StringBuilder arg1)
    {
        var _ = System.Globalization.CultureInfo.CurrentCulture;
        if (arg0.Title.IsFill())
        {
            arg1.AppendFormatLineProvider(_, StringTable.Get(1356), Labels.TagResult_Title, arg0.Title);
        }
        if (arg0.Make.IsFill())
        {
            arg1.AppendFormatLineProvider(_, StringTable.Get(1356), Labels.TagResult_Make, arg0.Make);
        }
        if (arg0.Model.IsFill())
        {
            arg1.AppendFormatLineProvider(_, StringTable.Get(1356), Labels.TagResult_Model, arg0.Model);
        }
        if (arg0.Software.IsFill())
        {
            arg1.AppendFormatLineProvider(_, StringTable.Get(1356), Labels.TagResult_Software, arg0.Software);
        }
        if (arg0.DateTime != null)
        {
            arg1.AppendFormatLineProvider(_, StringTable.Get(1356), Labels.TagResult_DateTime, arg0.DateTime.Value);
        }
        if (arg0.Creator.IsFill())
        {
            arg1.AppendFormatLineProvider(_, StringTable.Get(1356), Labels.TagResult_Creator, arg0.Creator);
        }
        if (arg0.FocalLength != null)
        {
            arg1.AppendFormatLineProvider(_, StringTable.Get(1356), Labels.TagResult_FocalLength, arg0.FocalLength.Value);
        }
        if (arg0.FNumber != null)
        {
            arg1.AppendFormatLineProvider(_, StringTable.Get(1356), Labels.TagResult_FNumber, arg0.FNumber.Value);
        }
        if (arg0.ExposureTime != null && arg0.ExposureTime > 0.0)
        {
            var et = (1.0 / (double)arg0.ExposureTime);
            arg1.AppendFormatLineProvider(_, StringTable.Get(1360), Labels.TagResult_ExposureTime, et);
        }
        if (arg0.ISOSpeedRatings != null)
        {
            arg1.Append(Labels.TagResult_ISOSpeedRatings);
            arg1.AppendFormatLineProvider(_, StringTable.Get(1357), arg0.ISOSpeedRatings.Value);
        }
        if (arg0.Keywords?.Length > 0)
        {
            arg1.AppendFormatLineProvider(_, StringTable.Get(1356), Labels.TagResult_Keywords, StringUtil.JoinAll(arg0.Keywords, ","));
        }
        if (arg0.Rating != null)
        {
            arg1.AppendFormatLineProvider(_, StringTable.Get(1356), Labels.TagResult_Rating, arg0.Rating.Value);
        }
        if (arg0.Copyright.IsFill())
        {
            arg1.AppendFormatLineProvider(_, StringTable.Get(1356), Labels.TagResult_Copyright, arg0.Copyright);
        }

        if (arg0.Comment.IsFill())
        {
            arg1.AppendFormatLineProvider(_, StringTable.Get(1356), Labels.TagResult_Comment, arg0.Comment);
        }

        return arg1;
    }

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
    public static IEnumerable<Category> EnumerateChain(this Category arg0)
    {
        while ((arg0 = arg0?.Parent) is not null)
        {
            yield return arg0;
        }
    }
}
