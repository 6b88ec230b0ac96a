/*
 * Computes the standard reflected CRC-32 of a stream using a 256-entry lookup table built once per
 * instance.
 */
namespace Dravenor.Security.Microsoft.CRC
{
	using System.IO;

	public class Crc32Calculator
	{
		private uint[] table;

		public Crc32Calculator()
		{
			// 0xEDB88320, the bit-reversed CRC-32 polynomial.
			uint polynomial = 3988292384u;
			table = new uint[256];
			for (uint index = 0u; index < 256; index++)
			{
				uint crc = index;
				for (uint bit = 8u; bit > 0; bit--)
				{
					if ((crc & 1) == 1)
					{
						crc = (crc >> 1) ^ polynomial;
					}
					else
					{
						crc >>= 1;
					}
				}
				table[index] = crc;
			}
		}

		public uint GetCrc32(Stream stream)
		{
			// Starts at all ones and is complemented at the end. Reading starts at the stream's
			// current position, and an empty stream yields 0.
			uint crc = uint.MaxValue;
			byte[] buffer = new byte[1024];
			int bytesRead;
			int bufferSize = 1024;
			for (bytesRead = stream.Read(buffer, 0, bufferSize); bytesRead > 0; bytesRead = stream.Read(buffer, 0, bufferSize))
			{
				for (int i = 0; i < bytesRead; i++)
				{
					crc = (crc >> 8) ^ table[(buffer[i] ^ crc) & 0xFF];
				}
			}
			return ~crc;
		}
	}
}
