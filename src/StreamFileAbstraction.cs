/*
 * Adapts a caller's stream so TagLib can read it. WriteStream is null, so no writing stream is
 * offered.
 */
using System;
using System.IO;

public sealed class StreamFileAbstraction : TagLib.File.IFileAbstraction
{
	private readonly string name;
	private readonly Stream stream;
	public string Name { get { return this.name; } }
	public Stream ReadStream { get { return this.stream; } }
	public Stream WriteStream { get { return null; } }

	private long streamLength = -1;
	/// <summary>
	/// Before CloseStream runs, streamLength is -1 and Length reports the current read position.
	/// After that, it is the position recorded at close.
	/// </summary>
	public long Length { get { return this.streamLength < 0 ? this.ReadStream.Position : this.streamLength; } }

	private readonly bool leaveStreamOpen;

	public StreamFileAbstraction(string name, Stream readStream, bool leaveStreamOpen = false)
	{
		this.name = name ?? throw new ArgumentNullException("name");
		this.stream = readStream ?? throw new ArgumentNullException("readStream");
		this.leaveStreamOpen = leaveStreamOpen;
	}

	public void CloseStream(Stream stream)
	{
		// When leaveStreamOpen is set, nothing is closed or recorded, so Length keeps following
		// the position.
		if (stream != null && !this.leaveStreamOpen)
		{
			this.streamLength = stream.Position;
			stream.Close();
		}
	}
}
