internal sealed class ArchiveHeader
{
	public string Signature
	{
		get => this.signature;
		private set => this.signature = value;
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

	public bool HasFlagA
	{
		get => this.hasFlagA;
		private set => this.hasFlagA = value;
	}

	public bool HasFlagB
	{
		get => this.hasFlagB;
		private set => this.hasFlagB = value;
	}

	public bool HasFlagC
	{
		get => this.hasFlagC;
		private set => this.hasFlagC = value;
	}

	public bool HasFlagD
	{
		get => this.hasFlagD;
		private set => this.hasFlagD = value;
	}

	public bool HasFlagE
	{
		get => this.hasFlagE;
		private set => this.hasFlagE = value;
	}

	public bool HasFlagF
	{
		get => this.hasFlagF;
		private set => this.hasFlagF = value;
	}

	public bool HasFlagG
	{
		get => this.hasFlagG;
		private set => this.hasFlagG = value;
	}

	public bool HasFlagH
	{
		get => this.hasFlagH;
		private set => this.hasFlagH = value;
	}

	public bool HasFlagI
	{
		get => this.hasFlagI;
		private set => this.hasFlagI = value;
	}

	public ArchiveHeader()
		: base()
	{
		Signature = string.Empty;
	}

	private static bool IsValidSignature(string arg0)
	{
		if (arg0.Length < 3) return false;
		for (var i = 0; i < arg0.Length; i++)
		{
			var c = arg0[i];
			if (c is not (>= 'A' and <= 'Z' or >= '0' and <= '9')) return false;
		}

		return true;
	}
	
	public static ArchiveHeader ReadHeader(BinaryReader arg0, Id3v2Tag arg1)
	{
		long dataLen = 0;
		var oh = arg1.MajorVersion;
		var num = 4;
		if (oh is 2) num = 3;
		else if (oh is 3 or 4) num = 4;

		var str = new string(arg0.ReadChars(num));
		if (!IsValidSignature(str)) return null;
		var gcSet = new ArchiveHeader();
		gcSet.Signature = str;
		gcSet.FormatVersion = oh;
		var gcSet2 = gcSet;
		if (gcSet2.Signature == StringTable.gab(1242) || gcSet2.Signature == StringTable.gab(1243))
		{
			gcSet2.HasFlagI = true;
			return gcSet2;
		}

		if (oh == 2)
		{
			dataLen = Id3v2Tag.DecodeBigEndian(arg0.ReadBytes(3));
		}
		else if (oh == 3 || oh == 4)
		{
			var bytes2 = arg0.ReadBytes(4);
			var sizeValue1 = Id3v2Tag.DecodeSyncSafe(bytes2);
			var sizeValue2 = Id3v2Tag.DecodeBigEndian(bytes2);
			if (sizeValue2 > sizeValue1 && sizeValue2 > 127u)
			{
				if ((2u + sizeValue2 + arg0.BaseStream.Position) > arg1.DataEnd)
				{
					sizeValue2 = sizeValue1;
				}
				else
				{
					var position = arg0.BaseStream.Position;
					arg0.BaseStream.Position = 2u + sizeValue1 + arg0.BaseStream.Position;
					var str4 = new string(arg0.ReadChars(num));
					arg0.BaseStream.Position = 2u + sizeValue2 + position;
					if (!IsValidSignature(new string(arg0.ReadChars(num))) && IsValidSignature(str4))
					{
						sizeValue2 = sizeValue1;
					}

					arg0.BaseStream.Position = position;
				}
			}

			dataLen = sizeValue2;
			if (dataLen + arg0.BaseStream.Position > arg1.DataEnd)
			{
				throw new Exception(StringTable.gab(1244));
			}
		}

		gcSet2.PayloadLength = dataLen;
		if (oh < 2) return gcSet2;
		if (oh == 3)
		{
			var b = arg0.ReadByte();
			gcSet2.HasFlagA = (b & 128) != 0;
			gcSet2.HasFlagB = (b & 64) != 0;
			gcSet2.HasFlagC = (b & 32) != 0;
			b = arg0.ReadByte();
			gcSet2.HasFlagD = (b & 128) != 0;
			gcSet2.HasFlagE = (b & 64) != 0;
			gcSet2.HasFlagF = (b & 32) != 0;
		}
		else if (oh == 4)
		{
			var b = arg0.ReadByte();
			gcSet2.HasFlagA = (b & 64) != 0;
			gcSet2.HasFlagB = (b & 32) != 0;
			gcSet2.HasFlagC = (b & 16) != 0;
			b = arg0.ReadByte();
			gcSet2.HasFlagF = (b & 64) != 0;
			gcSet2.HasFlagD = (b & 8) != 0;
			gcSet2.HasFlagE = (b & 4) != 0;
			gcSet2.HasFlagG = (b & 2) != 0;
			gcSet2.HasFlagH = (b & 1) != 0;
		}

		if (gcSet2.PayloadLength > 0) gcSet2.Payload = arg0.ReadBytes((int)gcSet2.PayloadLength);
		return gcSet2;
	}

	private string signature;

	private byte[] payload;

	private long payloadLength;

	private int formatVersion;

	private bool hasFlagA;

	private bool hasFlagB;

	private bool hasFlagC;

	private bool hasFlagD;

	private bool hasFlagE;

	private bool hasFlagF;

	private bool hasFlagG;

	private bool hasFlagH;

	private bool hasFlagI;
}
