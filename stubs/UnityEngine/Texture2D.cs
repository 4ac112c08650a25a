// Stand-in for UnityEngine.Texture2D: a pixel buffer (RGBA) that can be read from the screen and encoded.
using System;

namespace UnityEngine
{
	public sealed class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			w = width;
			h = height;
			pixels = new Color[width * height];
		}

		public Color GetPixel(int x, int y) { return pixels[y * w + x]; }
		public void SetPixel(int x, int y, Color c) { pixels[y * w + x] = c; }
		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
		// No frame buffer here: reading the screen leaves the pixels as they are.
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
		public byte[] EncodeToJPG(int quality) { return EncodeToPNG(); }
		public byte[] EncodeToJPG() { return EncodeToPNG(); }
		public byte[] EncodeToPNG()
		{
			var data = new byte[pixels.Length * 4];
			for (int i = 0; i < pixels.Length; i++)
			{
				Color32 c = pixels[i];
				data[i * 4] = c.r;
				data[i * 4 + 1] = c.g;
				data[i * 4 + 2] = c.b;
				data[i * 4 + 3] = c.a;
			}
			return data;
		}
	}
}
