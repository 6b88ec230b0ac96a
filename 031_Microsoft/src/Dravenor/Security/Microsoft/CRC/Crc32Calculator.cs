namespace Dravenor.Security.Microsoft.CRC
{
	using System.IO;

	public class Crc32Calculator
	{
		private uint[] table;

		public Crc32Calculator()
		{
			uint num = 3988292384u;
			table = new uint[256];
			for (uint num2 = 0u; num2 < 256; num2++)
			{
				uint num3 = num2;
				for (uint num4 = 8u; num4 > 0; num4--)
				{
					if ((num3 & 1) == 1)
					{
						num3 = (num3 >> 1) ^ num;
					}
					else
					{
						num3 >>= 1;
					}
				}
				table[num2] = num3;
			}
		}

		public uint GetCrc32(Stream stream)
		{
			uint num = uint.MaxValue;
			byte[] array = new byte[1024];
			int num2;
			int num3 = 1024;
			for (num2 = stream.Read(array, 0, num3); num2 > 0; num2 = stream.Read(array, 0, num3))
			{
				for (int i = 0; i < num2; i++)
				{
					num = (num >> 8) ^ table[(array[i] ^ num) & 0xFF];
				}
			}
			return ~num;
		}
	}
}
