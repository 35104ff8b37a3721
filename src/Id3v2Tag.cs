using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
///    Reads the ID3v2 tag at the start of an MPEG file and the text
///    values of its most common frames.
/// </summary>
internal sealed class Id3v2Tag
{
	#region Constants
	private static readonly byte[] ID3V2_BYTES = { (byte)'I', (byte)'D', (byte)'3' };

	#endregion
	#region Private Fields
	private int  majorVersion;
	private int  revisionVersion;
	private bool unsynchronized;
	private bool extended;
	private bool experimental;
	private bool footer;
	private ulong extendedHeaderSize;
	private bool isUpdate;
	private bool hasCrcData;
	private bool hasRestrictions;
	private byte restrictions;
	private bool hasTag;
	private long tagSize;
	private long dataEnd;

	private string title      = string.Empty;
	private string artist     = string.Empty;
	private string album      = string.Empty;
	private string year       = string.Empty;
	private string comment    = string.Empty;
	private string genre      = string.Empty;
	private string track      = string.Empty;
	private string trackCount = string.Empty;
	#endregion

	#region Properties

	/// <summary>
	///    Gets the ID3v2 Major Version of the tag.
	/// </summary>
	public int MajorVersion {get => majorVersion; private set => majorVersion=value;}

	/// <summary>
	///    Gets the ID3v2 Revision Version of the tag.
	/// </summary>
	public int Revision {get => revisionVersion; private set => revisionVersion=value;}
	/// <summary>
	///    Gets the restrictions byte of the extended header.
	/// </summary>
	public byte Restrictions {get => restrictions; private set => restrictions=value;}
	/// <summary>
	///    Gets whether or not a valid ID3v2 identifier was found.
	/// </summary>
	public bool HasTag {get => hasTag; private set => hasTag=value;}
	/// <summary>
	///    Gets the stream position at which the tag data ends.
	/// </summary>
	public long DataEnd {get => dataEnd; private set => dataEnd=value;}
	public string Title {get => title; private set => title=value;}
	public string Artist {get => artist; private set => artist=value;}
	public string Album {get => album; private set => album=value;}
	public string Year {get => year; private set => year=value;}
	public string Comment {get => comment; private set => comment=value;}
	public string Genre {get => genre; private set => genre=value;}
	public string Track {get => track; private set => track=value;}
	public string TrackCount {get => trackCount; private set => trackCount=value;}
	#endregion

	#region Constructors

	/// <summary>
	///    Creates a new instance of <see cref="Id3v2Tag" /> without
	///    data.
	/// </summary>
	public Id3v2Tag ()
	{
	}

	/// <summary>
	///    Reads the tag from the start of the specified stream.
	/// </summary>
	public Id3v2Tag (Stream fs) : this(fs, 0L)
	{
	}

	/// <summary>
	///    Constructs and initializes a new instance of
	///    <see cref="Id3v2Tag" /> by reading its contents from a specified
	///    position in a specified stream.
	/// </summary>
	/// <param name="fs">
	///    A <see cref="Stream" /> object to read the contents of
	///    the current instance from.
	/// </param>
	/// <param name="startPos">
	///    A <see cref="long" /> specifying the seek position in
	///    <paramref name="fs" /> at which the current instance
	///    begins.
	/// </param>
	public Id3v2Tag (Stream fs, long startPos)
	{
		Read(fs,startPos);
	}

	#endregion
	#region Public Methods

	/// <summary>
	///    Checks if a valid ID3v2 header starts at the specified position.
	/// </summary>
	/// <param name="fs">
	///    A <see cref="Stream" /> object to search in.
	/// </param>
	/// <param name="startpos">
	///    A <see cref="long" /> value specifying the position at which the
	///    ID3v2 header begins in <paramref name="fs" />.
	/// </param>
	/// <returns>
	///    A <see cref="bool" /> value indicating whether or not
	///    the case is as described above.
	/// </returns>
	public static bool IsValidHeaderAt(Stream fs, long startpos)
	{
		if (fs.Length < 128)
			return false;
		if(fs.Position != startpos)
			fs.Position = startpos;
		byte[] data = new byte[10];
		StreamExtensions.ReadFully(fs, data, data.Length);
		return IsValidHeader(data);
	}

	public static bool IsValidHeader(byte[] data)
	{
		/*
		* Check if the following are true.
		*
		* 1: "ID3" is at the start of the header
		* 2: the version bytes are not 255
		* 3: bit 7 should be zero in all four size bytes
		*/

		return (data.Length >= 10) &&
			(data[0] == ID3V2_BYTES[0]) &&
			(data[1] == ID3V2_BYTES[1]) &&
			(data[2] == ID3V2_BYTES[2]) &&
			(data[3] != 255) &&
			(data[4] != 255) &&
			((BitConverter.ToUInt32(data, 6) & 0x80808080) == 0);
	}
	#endregion
#region private methods
	private void readHeader(BinaryReader reader)
	{
		var id = new string(reader.ReadChars(3));
		if (!id.Equals ("ID3")) {
			hasTag = false;
			return;
		}
		hasTag = true;
		majorVersion = reader.ReadByte ();
		revisionVersion = reader.ReadByte ();

		var flags = reader.ReadByte ();
		unsynchronized = (flags & (1 << 7)) != 0;
		extended = (flags & (1 << 6)) != 0;
		experimental = (flags & (1 << 5)) != 0;
		uint size = DecodeSyncSafe (reader.ReadBytes (4)) + 10;
		tagSize = size;
	}
	public void Read(Stream fs,long startPos)
	{
		readTag(fs, startPos);
		var nextTagPosition = fs.Position;
		while (IsValidHeaderAt (fs, nextTagPosition)) {
			var nextTag = new Id3v2Tag ();
			nextTag.readTag (fs, nextTagPosition);
			title = combineString (title, nextTag.title);
			artist = combineString (artist, nextTag.artist);
			album = combineString (album, nextTag.album);
			year = combineString (year, nextTag.year);
			track = combineString (track, nextTag.track);
			genre = combineString (genre, nextTag.genre);
			comment = combineString (comment, nextTag.comment);
			if (fs.Position <= nextTagPosition)
				break;
			nextTagPosition = fs.Position;
		}
	}
	private void readTag(Stream fs,long startPos)
	{
		if(fs.Position != startPos)
			fs.Position = startPos;
		using (var reader = new BinaryReader (fs,System.Text.Encoding.ASCII,true)) {

			// Read the raw header data from the file
			readHeader(reader);

			// Renders the actual stored tag end.
			dataEnd = tagSize + startPos;

			if (hasTag) {
				if (extended)
					readExtendedHeader (reader);
				var frames = readFrames (reader);
				readFrameTexts (frames);

				// If we actually have a valid footer, read it here.
				if (footer) {
					readFooter (reader);
				}
			}
		}
	}
	/// <summary>
	/// Sequentually read frames from the reader and stop at the expected frame end or missing padding
	/// </summary>
	/// <param name="reader"></param>
	private Dictionary<string, ArchiveHeader> readFrames(BinaryReader reader)
	{
		var frames = new Dictionary<string,ArchiveHeader> (20);
		
		// Read the raw frame data from the file.
		do {
			ArchiveHeader frame = ArchiveHeader.ReadHeader (reader,this);
			if (frame == null || frame.IsPadding) {
				/* We have reached the padding area at the end of * the tag unstuff the position we
				* started reading the current frame. */
				reader.BaseStream.Position = dataEnd;
				break;
			}
			frames [frame.FrameId] = frame;
		} while (reader.BaseStream.Position < dataEnd);
		return frames;
	}
	private void readFrameTexts(Dictionary<string,ArchiveHeader> frames)
	{
		if (majorVersion == 2)
		{
			title = getFrameText(StringTable.Get(1226), frames, false);
			artist = getFrameText(StringTable.Get(1227), frames, false);
			album = getFrameText(StringTable.Get(1228), frames, false);
			year = getFrameText(StringTable.Get(1229), frames, false);
			track = getFrameText(StringTable.Get(1230), frames, false);
			genre = getFrameText(StringTable.Get(1231), frames, false);
			comment = getFrameText(StringTable.Get(1232), frames, false);
		}
		else
		{
			title = getFrameText(StringTable.Get(1233), frames, false);
			artist = getFrameText(StringTable.Get(1234), frames, false);
			album = getFrameText(StringTable.Get(1235), frames, false);
			year = getFrameText(StringTable.Get(1236), frames, false);
			track = getFrameText(StringTable.Get(1237), frames, false);
			genre = getFrameText(StringTable.Get(1238), frames, false);
			comment = getFrameText(StringTable.Get(1239), frames, true);

			// Prefer the recording date when it is present
			string recordingYear = getFrameText("TDRC", frames, false);
			if (!string.IsNullOrEmpty(recordingYear))
				year = recordingYear;
		}

		if (StringUtil.HasText(track))
		{
			string[] trackParts = track.Split('/', StringSplitOptions.None);
			track = trackParts[0];
			if (trackParts.Length > 1)
				trackCount = trackParts[1];
		}
	}
	/// <summary>
	/// Returns the text of the frame with the given identifier, or an empty string.
	/// </summary>
	private static string getFrameText(string frameId, Dictionary<string,ArchiveHeader> frames, bool hasLanguage)
	{
		ArchiveHeader frame;
		if (!frames.TryGetValue(frameId, out frame))
			return string.Empty;
		return decodeText(frame.Payload, hasLanguage);
	}
	/// <summary>
	/// Decodes the text of a frame using the encoding named by its first byte.
	/// </summary>
	private static string decodeText(byte[] data, bool hasLanguage)
	{
		if (data == null || data.Length == 0)
			return string.Empty;

		byte encodingType = data[0];
		string text;
		int offset = 1;
		if (hasLanguage)
			offset += 3;

		Encoding encoding = Encoding.GetEncoding(28591);
		if (encodingType == 1)
			encoding = data.Length > offset + 1 && data[offset] == 0xFE && data[offset + 1] == 0xFF ? Encoding.BigEndianUnicode : Encoding.Unicode;
		else if (encodingType == 2)
			encoding = Encoding.BigEndianUnicode;
		else if (encodingType == 3)
			encoding = Encoding.UTF8;

		text = encoding.GetString(data, offset, data.Length - offset);
		if (hasLanguage)
			text = text.Split('\0', StringSplitOptions.RemoveEmptyEntries).LastOrDefault() + string.Empty;

		return StringUtil.TrimChar(text, '\0').TrimStart('\uFEFF');
	}
	#endregion
	#region private methods
	/// <summary>
	/// Parse the tag footer.
	/// </summary>
	/// <param name="reader">File location to read data from</param>
	private void readFooter(BinaryReader reader)
	{
		var id = new string(reader.ReadChars(3));
		if (id.Equals(StringTable.Get(1241)))
			hasTag = true;

		majorVersion = reader.ReadByte ();
		revisionVersion = reader.ReadByte ();

		if (hasTag && majorVersion <= 4) {
			var flags = reader.ReadByte ();
			if (majorVersion == 2) {
				unsynchronized = (flags & (1 << 7)) != 0;
				extended = (flags & (1 << 6)) != 0;
			} else if (majorVersion == 3) {
				unsynchronized = (flags & (1 << 7)) != 0;
				extended = (flags & (1 << 6)) != 0;
				experimental = (flags & (1 << 5)) != 0;
			} else if (majorVersion == 4) {
				unsynchronized = (flags & (1 << 7)) != 0;
				extended = (flags & (1 << 6)) != 0;
				experimental = (flags & (1 << 5)) != 0;
				footer = (flags & (1 << 4)) != 0;
			}
			uint size = DecodeSyncSafe (reader.ReadBytes (4)) + 10;
			tagSize = size;
			dataEnd = reader.BaseStream.Position;
		}
	}
	/// <summary>
	/// Parse the option extended version two header.
	/// </summary>
	/// <param name="reader">File location to read data from</param>
	private void readExtendedHeader(BinaryReader reader)
	{
		// Version 2.3: a plain size of the flags, padding size and CRC that follow it.
		if (majorVersion == 3) {
			extendedHeaderSize = DecodeBigEndian(reader.ReadBytes(4));
			reader.BaseStream.Position += (long)extendedHeaderSize;
			return;
		}
		uint size = DecodeSyncSafe(reader.ReadBytes(4)) + 10;

		extendedHeaderSize = size;

		byte flagsLength = reader.ReadByte ();
		byte[] flags = reader.ReadBytes(flagsLength);
		byte firstFlags = flags.Length > 0 ? flags[0] : (byte)0;

		isUpdate = (firstFlags & (1 << 6)) != 0;

		hasCrcData = (firstFlags & (1 << 5)) != 0;
		 
		hasRestrictions= (firstFlags & (1 << 4)) != 0;
		if (isUpdate) {
			reader.ReadByte();
		}
		if (hasCrcData) {
			if(reader.ReadByte ()== 5)
			{
				size = DecodeSyncSafe(reader.ReadBytes(5)) + 10;
				extendedHeaderSize = size;
			}
		}
		if (hasRestrictions) {
			reader.ReadByte ();
			restrictions = reader.ReadByte();
		}
	}
	/// <summary>
	///    Decodes a sync-safe integer, falling back to a plain big-endian
	///    value when a byte has its high bit set.
	/// </summary>
	/// <param name="data"></param>
	/// <returns></returns>
	public static uint DecodeSyncSafe(byte[] data)
	{
		// Loop through all the bytes analyzing the syncSafeInteger (yes,
		// it is in fact an integer that is safe to synchronize).
		uint sum = 0;
		int length = data.Length - 1;

		for (int i = 0; i < data.Length; i++)
		{
			// If the bit for 128 (1000 0000) is not zero then the data was
			// either not encoded properly or not synced.
			if ((data[i] & 0x80) != 0)
				return DecodeBigEndian (data);

			// 7 because the bit for 128 does not count (see above), but
			// the rest of the bits do.
			sum |= (uint)data[i] << (7 * (length - i));
		}

		return sum;
	}
	/// <summary>
	///    Returns a unsigned integer representing the bytes in the
	///    array, most significant byte first.
	/// </summary>
	/// <returns>
	///   A <see cref="uint"/> representing the size.
	/// </returns>
	public static uint DecodeBigEndian(byte[] data)
	{
		uint sum = 0;
		int length = data.Length - 1;

		for (int i = 0; i < data.Length; i++)
			sum |= (uint) data[i] << (8 * (length - i));

		return sum;
	}
	/// <summary>
	/// Combine two string but prioritize the first one before the other if it is not empty
	/// </summary>
	/// <param name="first"></param>
	/// <param name="second"></param>
	/// <returns></returns>
	private static string combineString(string first, string second)
    {
		if(string.IsNullOrEmpty(first))
        {
			return second;
        }
		return first;
    }
	#endregion
}
