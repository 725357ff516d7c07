// Stand-in for Unity's textures and sprites (Texture, Texture2D, RenderTexture, Sprite, TextureFormat, FilterMode),
// Camera and ScreenCapture: textures hold their pixels in memory and EncodeToPNG writes a real PNG; there is no
// renderer, so a camera's Render only clears its target to the background colour and the screen reads as black.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        private Color[] pixels;

        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        // Allocated on first use, so blank art costs nothing until read.
        internal Color[] Pixels => pixels ?? (pixels = new Color[width * height]);
    }

    public class Texture2D : Texture
    {
        private readonly TextureFormat format;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        internal static Texture2D Blank(string name) => new Texture2D(100, 100, TextureFormat.RGBA32, false) { name = name };

        // An RGB24 texture keeps no alpha: it reads as opaque.
        private Color Store(Color color)
        {
            if (format == TextureFormat.RGB24) { color.a = 1f; }
            return color;
        }

        public Color[] GetPixels() => (Color[])Pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < colors.Length; i++) { Pixels[i] = Store(colors[i]); }
        }

        // Copies the rectangle from RenderTexture.active (the screen, black, when none) to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            int fromWidth = from != null ? from.width : Screen.width, fromHeight = from != null ? from.height : Screen.height;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < 0 || sy < 0 || sx >= fromWidth || sy >= fromHeight || dx < 0 || dy < 0 || dx >= width || dy >= height) { continue; }
                    Pixels[dy * width + dx] = Store(from != null ? from.Pixels[sy * fromWidth + sx] : Color.black);
                }
            }
        }

        public void Apply() { }

        public byte[] EncodeToPNG() => Png.Encode(Pixels, width, height, format != TextureFormat.RGB24);
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        internal static Sprite Blank(string name) => new Sprite { name = name, texture = Texture2D.Blank(name) };
    }

    public class Camera : Behaviour
    {
        public static Camera main => FindObjectOfType<Camera>();

        public RenderTexture targetTexture { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        public void Render()
        {
            if (targetTexture != null) { Array.Fill(targetTexture.Pixels, backgroundColor); }
        }
    }

    public static class ScreenCapture
    {
        // The screen shows nothing drawn: an opaque black PNG of the screen size, at the path given; a relative path is
        // placed under persistentDataPath, as on a phone.
        public static void CaptureScreenshot(string filename)
        {
            Color[] screen = new Color[Screen.width * Screen.height];
            Array.Fill(screen, Color.black);
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, filename), Png.Encode(screen, Screen.width, Screen.height, false));
        }
    }

    // PNG writer: 8-bit RGB or RGBA, no filtering, zlib-compressed; Unity's rows run bottom-up, PNG's top-down.
    internal static class Png
    {
        internal static byte[] Encode(Color[] pixels, int width, int height, bool alpha)
        {
            int channels = alpha ? 4 : 3;
            MemoryStream data = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(data, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + width * channels];
                for (int y = height - 1; 0 <= y; y--)
                {
                    for (int x = 0, k = 1; x < width; x++)
                    {
                        Color c = pixels[y * width + x];
                        row[k++] = Byte(c.r);
                        row[k++] = Byte(c.g);
                        row[k++] = Byte(c.b);
                        if (alpha) { row[k++] = Byte(c.a); }
                    }
                    zlib.Write(row, 0, row.Length);
                }
            }
            byte[] header = new byte[13];
            BigEndian(header, 0, (uint)width);
            BigEndian(header, 4, (uint)height);
            header[8] = 8;
            header[9] = (byte)(alpha ? 6 : 2);
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", data.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static byte Byte(float value) => (byte)Math.Round(Math.Clamp(value, 0f, 1f) * 255f);

        private static void BigEndian(byte[] bytes, int offset, uint value)
        {
            for (int i = 0; i < 4; i++) { bytes[offset + i] = (byte)(value >> (24 - 8 * i)); }
        }

        private static void Chunk(Stream stream, string type, byte[] data)
        {
            byte[] chunk = new byte[12 + data.Length];
            BigEndian(chunk, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            data.CopyTo(chunk, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= chunk[i];
                for (int bit = 0; bit < 8; bit++) { crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
            }
            BigEndian(chunk, 8 + data.Length, ~crc);
            stream.Write(chunk, 0, chunk.Length);
        }
    }
}
