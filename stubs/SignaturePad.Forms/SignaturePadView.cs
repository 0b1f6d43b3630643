// Stand-in for SignaturePad.Forms, not served by any registry here: only the members this project calls. A host draws by adding strokes; the image is a PNG of them, black on white.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png
    }

    public class SignaturePadView : View
    {
        /// <summary>
        /// Each stroke is a polyline in the view's own coordinates.
        /// </summary>
        public List<Point[]> Strokes { get; } = new List<Point[]>();

        public bool IsBlank => Strokes.TrueForAll(s => s.Length == 0);

        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format)
        {
            int w = Width > 0 ? (int)Math.Ceiling(Width) : 300, h = Height > 0 ? (int)Math.Ceiling(Height) : 150;
            var pixels = new byte[h, w];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    pixels[y, x] = 255;
                }
            }
            foreach (var stroke in Strokes)
            {
                for (int i = 0; i < stroke.Length; i++)
                {
                    Point a = stroke[Math.Max(i - 1, 0)], b = stroke[i];
                    int steps = (int)Math.Ceiling(Math.Max(Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y))) + 1;
                    for (int s = 0; s <= steps; s++)
                    {
                        int x = (int)Math.Round(a.X + (b.X - a.X) * s / steps), y = (int)Math.Round(a.Y + (b.Y - a.Y) * s / steps);
                        if (x >= 0 && y >= 0 && x < w && y < h)
                        {
                            pixels[y, x] = 0;
                        }
                    }
                }
            }
            return Task.FromResult<Stream>(new MemoryStream(EncodePng(pixels, w, h)));
        }

        /// <summary>
        /// 8-bit greyscale PNG: IHDR, one zlib-wrapped deflate IDAT, IEND.
        /// </summary>
        private static byte[] EncodePng(byte[,] pixels, int w, int h)
        {
            var raw = new byte[(w + 1) * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    raw[y * (w + 1) + 1 + x] = pixels[y, x];
                }
            }
            var zlib = new MemoryStream();
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x01);
            using (var deflate = new DeflateStream(zlib, CompressionLevel.Optimal, true))
            {
                deflate.Write(raw, 0, raw.Length);
            }
            uint s1 = 1, s2 = 0;
            foreach (byte b in raw)
            {
                s1 = (s1 + b) % 65521;
                s2 = (s2 + s1) % 65521;
            }
            WriteUInt(zlib, (s2 << 16) | s1);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new MemoryStream();
            WriteUInt(header, (uint)w);
            WriteUInt(header, (uint)h);
            header.Write(new byte[] { 8, 0, 0, 0, 0 }, 0, 5);
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", zlib.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++)
            {
                body[i] = (byte)type[i];
            }
            Array.Copy(data, 0, body, 4, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            WriteUInt(png, (uint)data.Length);
            png.Write(body, 0, body.Length);
            WriteUInt(png, ~crc);
        }

        private static void WriteUInt(Stream stream, uint value)
        {
            stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }
    }
}
