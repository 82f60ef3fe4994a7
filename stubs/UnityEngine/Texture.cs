// Stand-in for UnityEngine (Unity 4): the asset-like data types Texture, Texture2D (pixels kept; real PNG
// encode/decode), TextureFormat, FilterMode, TextureWrapMode, Material, Shader, Mesh, Font. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		ARGB32 = 5
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}

	public class Texture : Object
	{
		protected int texWidth;

		protected int texHeight;

		public int width { get { return texWidth; } }

		public int height { get { return texHeight; } }

		public FilterMode filterMode { get; set; }

		public TextureWrapMode wrapMode { get; set; }

		public int anisoLevel { get; set; }

		protected Texture()
		{
			filterMode = FilterMode.Bilinear;
			wrapMode = TextureWrapMode.Repeat;
			anisoLevel = 1;
		}
	}

	// Pixels are row-major from the bottom row (index = y * width + x), as Unity. New textures are transparent black.
	public class Texture2D : Texture
	{
		private Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			if (width <= 0 || height <= 0)
			{
				throw new ArgumentException("Texture has out of range width / height");
			}
			// The format and mipmap arguments are ignored in this stub, which keeps one level of
			// Color values. Unity builds a chain of mipmap levels when mipmap is true.
			texWidth = width;
			texHeight = height;
			pixels = new Color[width * height];
		}

		// Out-of-range coordinates are repeated or clamped by wrapMode, as Unity does.
		public Color GetPixel(int x, int y)
		{
			return pixels[Wrap(y, texHeight) * texWidth + Wrap(x, texWidth)];
		}

		// u and v run 0..1 over the texture; the four nearest pixels are blended.
		public Color GetPixelBilinear(float u, float v)
		{
			float fx = u * texWidth - 0.5f, fy = v * texHeight - 0.5f;
			int x = (int)Math.Floor(fx), y = (int)Math.Floor(fy);
			Color bottom = Lerp(GetPixel(x, y), GetPixel(x + 1, y), fx - x);
			Color top = Lerp(GetPixel(x, y + 1), GetPixel(x + 1, y + 1), fx - x);
			return Lerp(bottom, top, fy - y);
		}

		private static Color Lerp(Color a, Color b, float t)
		{
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		// Out-of-range coordinates are ignored.
		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < texWidth && y < texHeight)
			{
				pixels[y * texWidth + x] = color;
			}
		}

		public Color[] GetPixels()
		{
			return (Color[])pixels.Clone();
		}

		public void SetPixels(Color[] colors)
		{
			SetPixels(0, 0, texWidth, texHeight, colors);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > texWidth || y + blockHeight > texHeight)
			{
				throw new ArgumentException("Texture rectangle is out of bounds");
			}
			if (colors == null || colors.Length < blockWidth * blockHeight)
			{
				throw new ArgumentException("Array size must be at least width*height");
			}
			for (int j = 0; j < blockHeight; j++)
			{
				Array.Copy(colors, j * blockWidth, pixels, (y + j) * texWidth + x, blockWidth);
			}
		}

		/// <summary>
		/// Both Apply overloads have empty bodies in this stub, whereas Unity uploads the changed
		/// pixels to the GPU. Here GetPixel and EncodeToPNG read the pixels array directly, so
		/// SetPixel and SetPixels changes show at once whether or not Apply is called.
		/// </summary>
		public void Apply()
		{
		}

		public void Apply(bool updateMipmaps)
		{
		}

		internal override Object CloneAsset()
		{
			Texture2D copy = (Texture2D)base.CloneAsset();
			copy.pixels = (Color[])pixels.Clone();
			return copy;
		}

		private int Wrap(int v, int size)
		{
			if (wrapMode == TextureWrapMode.Repeat)
			{
				v %= size;
				return v < 0 ? v + size : v;
			}
			return v < 0 ? 0 : (v >= size ? size - 1 : v);
		}

		// PNG, 8-bit RGBA, non-interlaced; each row gets the filter with the smallest sum of absolute values.
		public byte[] EncodeToPNG()
		{
			int w = texWidth;
			int h = texHeight;
			int stride = w * 4;
			byte[] prev = new byte[stride];
			byte[] cur = new byte[stride];
			byte[] trial = new byte[stride];
			byte[] best = new byte[stride];
			MemoryStream compressed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(compressed, CompressionLevel.Optimal, true))
			{
				for (int row = 0; row < h; row++)
				{
					int y = h - 1 - row;
					for (int x = 0; x < w; x++)
					{
						Color c = pixels[y * w + x];
						cur[x * 4] = ToByte(c.r);
						cur[x * 4 + 1] = ToByte(c.g);
						cur[x * 4 + 2] = ToByte(c.b);
						cur[x * 4 + 3] = ToByte(c.a);
					}
					int bestType = 0;
					long bestScore = long.MaxValue;
					for (int type = 0; type <= 4; type++)
					{
						long score = 0;
						for (int i = 0; i < stride; i++)
						{
							int a = i >= 4 ? cur[i - 4] : 0;
							int c = i >= 4 ? prev[i - 4] : 0;
							trial[i] = (byte)(cur[i] - Predict(type, a, prev[i], c));
							score += Math.Abs((int)(sbyte)trial[i]);
						}
						if (score < bestScore)
						{
							bestScore = score;
							bestType = type;
							byte[] t = best;
							best = trial;
							trial = t;
						}
					}
					z.WriteByte((byte)bestType);
					z.Write(best, 0, stride);
					byte[] swap = prev;
					prev = cur;
					cur = swap;
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(PngSignature, 0, PngSignature.Length);
			byte[] header = new byte[13];
			WriteUInt32(header, 0, (uint)w);
			WriteUInt32(header, 4, (uint)h);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", compressed.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// Reads a PNG (any standard colour type and bit depth, tRNS, Adam7) and resizes the texture to it.
		// On bad data returns false and leaves the texture as it was.
		public bool LoadImage(byte[] data)
		{
			int w;
			int h;
			Color[] image;
			try
			{
				// This stub decodes PNG only, so JPEG data makes LoadImage return false here,
				// whereas Unity's LoadImage also accepts JPEG.
				if (!DecodePNG(data, out w, out h, out image))
				{
					return false;
				}
			}
			catch (Exception)
			{
				return false;
			}
			texWidth = w;
			texHeight = h;
			pixels = image;
			return true;
		}

		private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

		private static uint[] crcTable;

		private static byte ToByte(float v)
		{
			v = v > 0f ? (v < 1f ? v : 1f) : 0f;
			return (byte)(v * 255f + 0.5f);
		}

		private static int Predict(int type, int a, int b, int c)
		{
			switch (type)
			{
				case 1:
					return a;
				case 2:
					return b;
				case 3:
					return (a + b) >> 1;
				case 4:
					int p = a + b - c;
					int pa = Math.Abs(p - a);
					int pb = Math.Abs(p - b);
					int pc = Math.Abs(p - c);
					if (pa <= pb && pa <= pc)
					{
						return a;
					}
					return pb <= pc ? b : c;
				default:
					return 0;
			}
		}

		private static uint Crc(byte[] buffer, int offset, int count)
		{
			if (crcTable == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
					{
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					}
					table[n] = c;
				}
				crcTable = table;
			}
			uint crc = 0xFFFFFFFFu;
			for (int i = offset; i < offset + count; i++)
			{
				crc = crcTable[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
			}
			return crc ^ 0xFFFFFFFFu;
		}

		private static void WriteUInt32(byte[] buffer, int offset, uint v)
		{
			buffer[offset] = (byte)(v >> 24);
			buffer[offset + 1] = (byte)(v >> 16);
			buffer[offset + 2] = (byte)(v >> 8);
			buffer[offset + 3] = (byte)v;
		}

		private static uint ReadUInt32(byte[] buffer, int offset)
		{
			return ((uint)buffer[offset] << 24) | ((uint)buffer[offset + 1] << 16) | ((uint)buffer[offset + 2] << 8) | buffer[offset + 3];
		}

		private static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] chunk = new byte[data.Length + 12];
			WriteUInt32(chunk, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++)
			{
				chunk[4 + i] = (byte)type[i];
			}
			Array.Copy(data, 0, chunk, 8, data.Length);
			WriteUInt32(chunk, data.Length + 8, Crc(chunk, 4, data.Length + 4));
			s.Write(chunk, 0, chunk.Length);
		}

		private static bool DecodePNG(byte[] data, out int w, out int h, out Color[] image)
		{
			w = 0;
			h = 0;
			image = null;
			if (data == null || data.Length < 8)
			{
				return false;
			}
			for (int i = 0; i < 8; i++)
			{
				if (data[i] != PngSignature[i])
				{
					return false;
				}
			}
			int depth = 0;
			int colorType = -1;
			int interlace = 0;
			byte[] palette = null;
			byte[] trns = null;
			MemoryStream idat = new MemoryStream();
			bool ended = false;
			int pos = 8;
			while (!ended)
			{
				if (pos + 12 > data.Length)
				{
					return false;
				}
				uint length = ReadUInt32(data, pos);
				if (length > (uint)(data.Length - pos - 12))
				{
					return false;
				}
				int len = (int)length;
				string type = new string(new char[] { (char)data[pos + 4], (char)data[pos + 5], (char)data[pos + 6], (char)data[pos + 7] });
				if (Crc(data, pos + 4, len + 4) != ReadUInt32(data, pos + 8 + len))
				{
					return false;
				}
				int d = pos + 8;
				if (colorType < 0 && type != "IHDR")
				{
					return false;
				}
				switch (type)
				{
					case "IHDR":
						if (len != 13)
						{
							return false;
						}
						uint uw = ReadUInt32(data, d);
						uint uh = ReadUInt32(data, d + 4);
						if (uw == 0 || uh == 0 || uw > 16384 || uh > 16384)
						{
							return false;
						}
						w = (int)uw;
						h = (int)uh;
						depth = data[d + 8];
						colorType = data[d + 9];
						interlace = data[d + 12];
						bool depthOk;
						switch (colorType)
						{
							case 0:
								depthOk = depth == 1 || depth == 2 || depth == 4 || depth == 8 || depth == 16;
								break;
							case 3:
								depthOk = depth == 1 || depth == 2 || depth == 4 || depth == 8;
								break;
							case 2:
							case 4:
							case 6:
								depthOk = depth == 8 || depth == 16;
								break;
							default:
								depthOk = false;
								break;
						}
						if (!depthOk || data[d + 10] != 0 || data[d + 11] != 0 || interlace > 1)
						{
							return false;
						}
						break;
					case "PLTE":
						if (len % 3 != 0 || len == 0)
						{
							return false;
						}
						palette = new byte[len];
						Array.Copy(data, d, palette, 0, len);
						break;
					case "tRNS":
						trns = new byte[len];
						Array.Copy(data, d, trns, 0, len);
						break;
					case "IDAT":
						idat.Write(data, d, len);
						break;
					case "IEND":
						ended = true;
						break;
					default:
						if ((data[pos + 4] & 0x20) == 0)
						{
							return false;
						}
						break;
				}
				pos += len + 12;
			}
			if (colorType == 3 && palette == null)
			{
				return false;
			}
			byte[] raw;
			idat.Position = 0;
			using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
			{
				MemoryStream output = new MemoryStream();
				z.CopyTo(output);
				raw = output.ToArray();
			}
			int channels = colorType == 2 ? 3 : (colorType == 4 ? 2 : (colorType == 6 ? 4 : 1));
			int bitsPerPixel = channels * depth;
			int bpp = Math.Max(1, bitsPerPixel / 8);
			int max = (1 << depth) - 1;
			image = new Color[w * h];
			int[] startX = { 0, 4, 0, 2, 0, 1, 0 };
			int[] startY = { 0, 0, 4, 0, 2, 0, 1 };
			int[] stepX = { 8, 8, 4, 4, 2, 2, 1 };
			int[] stepY = { 8, 8, 8, 4, 4, 2, 2 };
			int offset = 0;
			int[] sample = new int[4];
			for (int pass = 0; pass < 7; pass++)
			{
				int x0 = interlace == 1 ? startX[pass] : 0;
				int y0 = interlace == 1 ? startY[pass] : 0;
				int dx = interlace == 1 ? stepX[pass] : 1;
				int dy = interlace == 1 ? stepY[pass] : 1;
				int pw = (w - x0 + dx - 1) / dx;
				int ph = (h - y0 + dy - 1) / dy;
				if (pw > 0 && ph > 0)
				{
					int stride = (pw * bitsPerPixel + 7) / 8;
					byte[] prev = new byte[stride];
					byte[] cur = new byte[stride];
					for (int r = 0; r < ph; r++)
					{
						if (offset + 1 + stride > raw.Length)
						{
							return false;
						}
						int filter = raw[offset];
						if (filter > 4)
						{
							return false;
						}
						for (int i = 0; i < stride; i++)
						{
							int a = i >= bpp ? cur[i - bpp] : 0;
							int c = i >= bpp ? prev[i - bpp] : 0;
							cur[i] = (byte)(raw[offset + 1 + i] + Predict(filter, a, prev[i], c));
						}
						offset += 1 + stride;
						int pngY = y0 + r * dy;
						for (int i = 0; i < pw; i++)
						{
							for (int ch = 0; ch < channels; ch++)
							{
								int s = i * channels + ch;
								if (depth == 8)
								{
									sample[ch] = cur[s];
								}
								else if (depth == 16)
								{
									sample[ch] = (cur[s * 2] << 8) | cur[s * 2 + 1];
								}
								else
								{
									int bit = s * depth;
									sample[ch] = (cur[bit >> 3] >> (8 - depth - (bit & 7))) & max;
								}
							}
							Color col;
							if (!ToColor(colorType, depth, max, sample, palette, trns, out col))
							{
								return false;
							}
							image[(h - 1 - pngY) * w + x0 + i * dx] = col;
						}
						byte[] t = prev;
						prev = cur;
						cur = t;
					}
				}
				if (interlace == 0)
				{
					break;
				}
			}
			return true;
		}

		private static bool ToColor(int colorType, int depth, int max, int[] s, byte[] palette, byte[] trns, out Color col)
		{
			float m = max;
			switch (colorType)
			{
				case 0:
					bool keyGrey = trns != null && trns.Length >= 2 && ((trns[0] << 8) | trns[1]) == s[0];
					col = new Color(s[0] / m, s[0] / m, s[0] / m, keyGrey ? 0f : 1f);
					return true;
				case 2:
					bool keyRgb = trns != null && trns.Length >= 6 && ((trns[0] << 8) | trns[1]) == s[0]
						&& ((trns[2] << 8) | trns[3]) == s[1] && ((trns[4] << 8) | trns[5]) == s[2];
					col = new Color(s[0] / m, s[1] / m, s[2] / m, keyRgb ? 0f : 1f);
					return true;
				case 3:
					int index = s[0];
					if (index * 3 + 2 >= palette.Length)
					{
						col = new Color();
						return false;
					}
					float alpha = trns != null && index < trns.Length ? trns[index] / 255f : 1f;
					col = new Color(palette[index * 3] / 255f, palette[index * 3 + 1] / 255f, palette[index * 3 + 2] / 255f, alpha);
					return true;
				case 4:
					col = new Color(s[0] / m, s[0] / m, s[0] / m, s[1] / m);
					return true;
				default:
					col = new Color(s[0] / m, s[1] / m, s[2] / m, s[3] / m);
					return true;
			}
		}
	}

	public class Shader : Object
	{
		private static Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		private Shader()
		{
		}

		// Every name is found; the same name gives the same shader, as Unity.
		public static Shader Find(string name)
		{
			Shader shader;
			if (name == null)
			{
				name = "";
			}
			// When no shader has been found under this name yet, this stub makes a new empty one,
			// so Find never returns null. Unity returns null for a name that matches no shader.
			if (!shaders.TryGetValue(name, out shader))
			{
				shader = new Shader();
				shader.name = name;
				shaders[name] = shader;
			}
			return shader;
		}
	}

	public class Material : Object
	{
		private Shader materialShader;

		private Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Material(Shader shader)
		{
			materialShader = shader;
		}

		public Texture mainTexture { get; set; }

		// The same colour as SetColor("_Color", ...); white until set, as the usual shaders' default.
		public Color color
		{
			get
			{
				Color c;
				return colors.TryGetValue("_Color", out c) ? c : new Color(1f, 1f, 1f, 1f);
			}
			set
			{
				colors["_Color"] = value;
			}
		}

		public void SetColor(string propertyName, Color color)
		{
			colors[propertyName] = color;
		}

		internal override Object CloneAsset()
		{
			Material copy = (Material)base.CloneAsset();
			copy.colors = new Dictionary<string, Color>(colors);
			return copy;
		}
	}

	// The getters return copies and the setters store copies, as Unity's do; unset arrays are empty.
	public class Mesh : Object
	{
		private Vector3[] meshVertices = new Vector3[0];

		private Vector2[] meshUv = new Vector2[0];

		private int[] meshTriangles = new int[0];

		private Color[] meshColors = new Color[0];

		private Vector3[] meshNormals = new Vector3[0];

		public Mesh()
		{
		}

		public Vector3[] vertices { get { return Copy(meshVertices); } set { meshVertices = Copy(value); } }

		public Vector2[] uv { get { return Copy(meshUv); } set { meshUv = Copy(value); } }

		/// <summary>
		/// This stub stores the triangle indices without any checks. It does not test that each
		/// index is below the vertex count or that the count is a multiple of three, whereas Unity
		/// rejects such triangle arrays with an error.
		/// </summary>
		public int[] triangles { get { return Copy(meshTriangles); } set { meshTriangles = Copy(value); } }

		public Color[] colors { get { return Copy(meshColors); } set { meshColors = Copy(value); } }

		public Vector3[] normals { get { return Copy(meshNormals); } set { meshNormals = Copy(value); } }

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool keepVertexLayout)
		{
			meshVertices = new Vector3[0];
			meshUv = new Vector2[0];
			meshTriangles = new int[0];
			meshColors = new Color[0];
			meshNormals = new Vector3[0];
		}

		// Nothing reads Mesh.bounds, so there is nothing to compute.
		public void RecalculateBounds()
		{
		}

		// Nothing reads Mesh.normals, so there is nothing to compute.
		public void RecalculateNormals()
		{
		}

		private static T[] Copy<T>(T[] array)
		{
			return array == null ? new T[0] : (T[])array.Clone();
		}
	}

	public class Font : Object
	{
	}
}
