/// <summary>
/// Reads one ID3v2 frame header, and its payload, from a BinaryReader at the frame start, using the
/// tag's major version to choose id length, size encoding and flag layout. ReadHeader fills the
/// properties, whose setters are private. It returns null for an invalid id and a frame marked
/// IsPadding for a padding id. It throws when the data would reach past the tag's DataEnd.
/// </summary>
internal sealed class ArchiveHeader
{
	public string FrameId
	{
		get => this.frameId;
		private set => this.frameId = value;
	}

	public byte[] Payload
	{
		get => this.payload;
		private set => this.payload = value;
	}

	public long PayloadLength
	{
		get => this.payloadLength;
		private set => this.payloadLength = value;
	}

	public int FormatVersion
	{
		get => this.formatVersion;
		private set => this.formatVersion = value;
	}

	public bool DiscardOnTagAlter
	{
		get => this.discardOnTagAlter;
		private set => this.discardOnTagAlter = value;
	}

	public bool DiscardOnFileAlter
	{
		get => this.discardOnFileAlter;
		private set => this.discardOnFileAlter = value;
	}

	public bool IsReadOnly
	{
		get => this.isReadOnly;
		private set => this.isReadOnly = value;
	}

	public bool IsCompressed
	{
		get => this.isCompressed;
		private set => this.isCompressed = value;
	}

	public bool IsEncrypted
	{
		get => this.isEncrypted;
		private set => this.isEncrypted = value;
	}

	public bool HasGroupingIdentity
	{
		get => this.hasGroupingIdentity;
		private set => this.hasGroupingIdentity = value;
	}

	public bool IsUnsynchronised
	{
		get => this.isUnsynchronised;
		private set => this.isUnsynchronised = value;
	}

	public bool HasDataLengthIndicator
	{
		get => this.hasDataLengthIndicator;
		private set => this.hasDataLengthIndicator = value;
	}

	public bool IsPadding
	{
		get => this.isPadding;
		private set => this.isPadding = value;
	}

	public ArchiveHeader()
		: base()
	{
		FrameId = string.Empty;
	}

	private static bool IsValidFrameId(string frameId)
	{
		if (frameId.Length < 3) return false;
		for (var i = 0; i < frameId.Length; i++)
		{
			var c = frameId[i];
			if (c is not (>= 'A' and <= 'Z' or >= '0' and <= '9')) return false;
		}

		return true;
	}
	
	public static ArchiveHeader ReadHeader(BinaryReader reader, Id3v2Tag tag)
	{
		long dataLen = 0;
		var majorVersion = tag.MajorVersion;
		var idLength = 4;
		// Version 2 uses three-character ids, and every other version reads four.
		if (majorVersion is 2) idLength = 3;
		else if (majorVersion is 3 or 4) idLength = 4;

		var frameId = new string(reader.ReadChars(idLength));
		// On an invalid id the reader has already moved past the id characters.
		if (!IsValidFrameId(frameId)) return null;
		var frame = new ArchiveHeader();
		frame.FrameId = frameId;
		frame.FormatVersion = majorVersion;
		// Two ids from the string table mark padding; such frames return at once, with no size,
		// flags or payload read.
		if (frame.FrameId == StringTable.Get(1242) || frame.FrameId == StringTable.Get(1243))
		{
			frame.IsPadding = true;
			return frame;
		}

		if (majorVersion == 2)
		{
			dataLen = Id3v2Tag.DecodeBigEndian(reader.ReadBytes(3));
		}
		else if (majorVersion == 3 || majorVersion == 4)
		{
			var sizeBytes = reader.ReadBytes(4);
			var syncSafeSize = Id3v2Tag.DecodeSyncSafe(sizeBytes);
			var plainSize = Id3v2Tag.DecodeBigEndian(sizeBytes);
			// When the plain big-endian reading is larger than the syncsafe one, the size is
			// ambiguous and what follows the frame decides it.
			if (plainSize > syncSafeSize && plainSize > 127u)
			{
				// The 2 skips the two flag bytes after the size; a plain size running past DataEnd
				// cannot hold, so the syncsafe size is taken.
				if ((2u + plainSize + reader.BaseStream.Position) > tag.DataEnd)
				{
					plainSize = syncSafeSize;
				}
				else
				{
					// Peek at the id after each candidate frame end and take the syncsafe size
					// only when it alone lands on a valid id; the position is then restored.
					var position = reader.BaseStream.Position;
					reader.BaseStream.Position = 2u + syncSafeSize + reader.BaseStream.Position;
					var idAfterSyncSafeSize = new string(reader.ReadChars(idLength));
					reader.BaseStream.Position = 2u + plainSize + position;
					if (!IsValidFrameId(new string(reader.ReadChars(idLength))) && IsValidFrameId(idAfterSyncSafeSize))
					{
						plainSize = syncSafeSize;
					}

					reader.BaseStream.Position = position;
				}
			}

			dataLen = plainSize;
			if (dataLen + reader.BaseStream.Position > tag.DataEnd)
			{
				throw new Exception(StringTable.Get(1244));
			}
		}

		frame.PayloadLength = dataLen;
		// Versions below 2 return after the size, and version 2 reads no flag bytes.
		if (majorVersion < 2) return frame;
		if (majorVersion == 3)
		{
			// Version 3 flags sit in the top three bits of each byte; a first byte of 0xC0 sets
			// both discard flags.
			var b = reader.ReadByte();
			frame.DiscardOnTagAlter = (b & 128) != 0;
			frame.DiscardOnFileAlter = (b & 64) != 0;
			frame.IsReadOnly = (b & 32) != 0;
			b = reader.ReadByte();
			frame.IsCompressed = (b & 128) != 0;
			frame.IsEncrypted = (b & 64) != 0;
			frame.HasGroupingIdentity = (b & 32) != 0;
		}
		else if (majorVersion == 4)
		{
			// Version 4 puts the status flags one bit lower and adds unsynchronisation and
			// data-length bits to the second byte.
			var b = reader.ReadByte();
			frame.DiscardOnTagAlter = (b & 64) != 0;
			frame.DiscardOnFileAlter = (b & 32) != 0;
			frame.IsReadOnly = (b & 16) != 0;
			b = reader.ReadByte();
			frame.HasGroupingIdentity = (b & 64) != 0;
			frame.IsCompressed = (b & 8) != 0;
			frame.IsEncrypted = (b & 4) != 0;
			frame.IsUnsynchronised = (b & 2) != 0;
			frame.HasDataLengthIndicator = (b & 1) != 0;
		}

		// A zero length leaves Payload null, and the long length is cast to int for ReadBytes.
		if (frame.PayloadLength > 0) frame.Payload = reader.ReadBytes((int)frame.PayloadLength);
		return frame;
	}

	private string frameId;

	private byte[] payload;

	private long payloadLength;

	private int formatVersion;

	private bool discardOnTagAlter;

	private bool discardOnFileAlter;

	private bool isReadOnly;

	private bool isCompressed;

	private bool isEncrypted;

	private bool hasGroupingIdentity;

	private bool isUnsynchronised;

	private bool hasDataLengthIndicator;

	private bool isPadding;
}
