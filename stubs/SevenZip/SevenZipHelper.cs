// Stand-in for the LZMA SDK helper SevenZip.Compression.LZMA.SevenZipHelper: real LZMA in the "alone" (.lzma) format,
// 5 property bytes, the uncompressed length as 8 bytes little-endian, then the LZMA stream. The codec is the
// SharpCompress package's.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
	public static class SevenZipHelper
	{
		// 8 MB dictionary, no end marker (the length is in the header).
		private const int Dictionary = 1 << 23;

		public static byte[] Compress(byte[] inputBytes)
		{
			MemoryStream output = new MemoryStream();
			MemoryStream body = new MemoryStream();
			byte[] properties;
			using (LzmaStream lzma = new LzmaStream(new LzmaEncoderProperties(false, Dictionary), false, body))
			{
				properties = lzma.Properties;
				lzma.Write(inputBytes, 0, inputBytes.Length);
			}
			output.Write(properties, 0, 5);
			long length = inputBytes.Length;
			for (int i = 0; i < 8; i++)
			{
				output.WriteByte((byte)(length >> (8 * i)));
			}
			byte[] data = body.ToArray();
			output.Write(data, 0, data.Length);
			return output.ToArray();
		}

		// The length may be -1 (unknown): the stream then ends with an end marker.
		public static byte[] Decompress(byte[] inputBytes)
		{
			if (inputBytes.Length < 13)
			{
				throw new InvalidDataException("LZMA data too short");
			}
			byte[] properties = new byte[5];
			Array.Copy(inputBytes, 0, properties, 0, 5);
			long length = 0;
			for (int i = 0; i < 8; i++)
			{
				length |= (long)inputBytes[5 + i] << (8 * i);
			}
			if (length == 0)
			{
				return new byte[0];
			}
			MemoryStream input = new MemoryStream(inputBytes, 13, inputBytes.Length - 13);
			MemoryStream output = new MemoryStream();
			using (LzmaStream lzma = new LzmaStream(properties, input, inputBytes.Length - 13, length))
			{
				lzma.CopyTo(output);
			}
			if (length >= 0 && output.Length != length)
			{
				throw new InvalidDataException("LZMA data ends early");
			}
			return output.ToArray();
		}
	}
}
