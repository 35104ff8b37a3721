using System.Buffers;

public static class BufferPool
{
	public static byte[] Rent(int minimumLength) => ArrayPool<byte>.Shared.Rent(minimumLength);

	public static byte[] RentForLength(long length) => Rent((int)length);

	public static void Return(byte[] buffer, bool clearArray)
	{
		if (buffer != null)
		{
			ArrayPool<byte>.Shared.Return(buffer, clearArray);
		}
	}
}
