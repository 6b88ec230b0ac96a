/*
 * Base for byte-stream receivers, with a helper that reads a whole seekable stream from its start
 * into an array.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace Obrotro.Networking.WebSocket.Rpc
{
	public abstract class RpcBytesReceiver : IRpcBytesReceiver
	{
		public abstract void BytesReceived(RpcConnection rpcConnection, Stream stream);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static byte[] GetBlob(Stream stream)
		{
			stream.Position = 0;
			var bytes = new byte[stream.Length];
			var offset = 0;
			while (offset < bytes.Length)
			{
				// Read may return fewer bytes than asked, so it loops; an early end leaves
				// trailing zeros.
				var read = stream.Read(bytes, offset, bytes.Length - offset);
				if (read <= 0)
					break;
				offset += read;
			}

			return bytes;
		}
	}
}
