/*
 * Converts between stored texture bytes and 32-bit ARGB bitmaps, and reads and writes .dds files
 * around them. DecodeDDS fills a row-major int array of ARGB pixels, handing each 4×4 block of the
 * compressed types to DecodeBlock, and copies it into a Bitmap. EncodeDDS does the reverse, sizing
 * its output with GetDDSDataLength and compressing each block through EncodeBlock. LoadDDS reads
 * size and type from a DDS header into an IMGINFO and decodes the data after it; SaveDDS writes
 * such a header in front of already encoded data. The class holds no state.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace NBA2K12TEXTUREEDITOR
{
    /// <summary>
    /// Texture codec for the types IFFLOADER reads: 1 DXT1 (BC1), 5 DXT5 (BC3), -43 RGBA (bytes
    /// B,G,R,A), -13 LA (bytes L,A) and -23 P8 (one byte a pixel, shown as a grey level), and the
    /// standard .dds file (128-byte header, then the data).
    /// </summary>
    internal static class IMGDECODE
    {
        /// <summary>
        /// Gives the byte length of one texture level, header excluded. Block types round each side
        /// up to whole 4×4 blocks, never below one: 10×6 DXT1 gives 3×2 blocks, 48 bytes, and DXT5
        /// 96. Any other type gives 0, so EncodeDDS then returns an empty array.
        /// </summary>
        public static int GetDDSDataLength(int w, int h, int type)
        {
            int blocks = Math.Max(1, (w + 3) / 4) * Math.Max(1, (h + 3) / 4);
            switch (type)
            {
                case 1: return blocks * 8;
                case 5: return blocks * 16;
                case -43: return w * h * 4;
                case -13: return w * h * 2;
                case -23: return w * h;
            }
            return 0;
        }

        /// <summary>
        /// Needs at least GetDDSDataLength bytes in data for info's size and type; a type not
        /// listed returns null, and LoadDDS passes that on.
        /// </summary>
        public static Bitmap DecodeDDS(byte[] data, IMGINFO info)
        {
            int w = info.w;
            int h = info.h;
            int[] px = new int[w * h];
            switch (info.type)
            {
                case 1:
                case 5:
                    int bw = (w + 3) / 4;
                    int bsize = info.type == 1 ? 8 : 16;
                    // Blocks run row by row; block b has its corner at column b % bw * 4 and row b
                    // / bw * 4, so with bw = 3, block 4 starts at (4, 4).
                    for (int b = 0; b < bw * ((h + 3) / 4); b++)
                    {
                        DecodeBlock(data, b * bsize, info.type, px, w, h, b % bw * 4, b / bw * 4);
                    }
                    break;
                case -43:
                    // On a little-endian machine the stored bytes B,G,R,A read as one int
                    // 0xAARRGGBB, the layout Format32bppArgb expects, so a plain byte copy is
                    // enough.
                    Buffer.BlockCopy(data, 0, px, 0, px.Length * 4);
                    break;
                case -13:
                    for (int i = 0; i < px.Length; i++)
                    {
                        // Multiplying by 0x10101 copies the luminance byte into blue, green and
                        // red: L 0x80 with A 0x40 gives 0x40808080.
                        px[i] = data[i * 2 + 1] << 24 | data[i * 2] * 0x10101;
                    }
                    break;
                case -23:
                    for (int i = 0; i < px.Length; i++)
                    {
                        px[i] = unchecked((int)0xFF000000) | data[i] * 0x10101;
                    }
                    break;
                default:
                    return null;
            }
            Bitmap bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            // Rows are copied one at a time so that the bitmap's Stride, not w * 4, decides where
            // each row starts.
            for (int y = 0; y < h; y++)
            {
                Marshal.Copy(px, y * w, bd.Scan0 + y * bd.Stride, w);
            }
            bmp.UnlockBits(bd);
            return bmp;
        }

        public static byte[] EncodeDDS(Bitmap bmp, int type)
        {
            int w = bmp.Width;
            int h = bmp.Height;
            int[] px = new int[w * h];
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < h; y++)
            {
                Marshal.Copy(bd.Scan0 + y * bd.Stride, px, y * w, w);
            }
            bmp.UnlockBits(bd);
            byte[] data = new byte[GetDDSDataLength(w, h, type)];
            if (type == 1 || type == 5)
            {
                int bw = (w + 3) / 4;
                int bsize = type == 1 ? 8 : 16;
                int[] block = new int[16];
                // The block count comes from the data length, so it covers the same rounded-up
                // grid that GetDDSDataLength sized.
                for (int b = 0; b < data.Length / bsize; b++)
                {
                    for (int i = 0; i < 16; i++)
                    {
                        // Blocks that hang over the right or bottom edge repeat the last column or
                        // row: for w = 6, the second block's columns 6 and 7 both read column 5.
                        int x = Math.Min(b % bw * 4 + i % 4, w - 1);
                        int y = Math.Min(b / bw * 4 + i / 4, h - 1);
                        block[i] = px[y * w + x];
                    }
                    EncodeBlock(block, type, data, b * bsize);
                }
            }
            else if (type == -43)
            {
                // The reverse of DecodeDDS's copy: each ARGB int becomes the bytes B,G,R,A.
                Buffer.BlockCopy(px, 0, data, 0, data.Length);
            }
            else if (type == -13 || type == -23)
            {
                int step = type == -13 ? 2 : 1;
                for (int i = 0; i < px.Length; i++)
                {
                    Color c = Color.FromArgb(px[i]);
                    // Luma weights 77, 150 and 29 sum to 256, so the shift divides by 256 and
                    // white stays 255; P8 keeps only this byte, LA adds alpha after it.
                    data[i * step] = (byte)((c.R * 77 + c.G * 150 + c.B * 29) >> 8);
                    if (step == 2)
                    {
                        data[i * 2 + 1] = c.A;
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Reads the header at fixed offsets: height at 12, width at 16, the FourCC at 84 and the
        /// RGB bit count at 88.
        /// </summary>
        public static Bitmap LoadDDS(string fname)
        {
            byte[] file = File.ReadAllBytes(fname);
            IMGINFO info = new IMGINFO
            {
                h = BitConverter.ToInt32(file, 12),
                w = BitConverter.ToInt32(file, 16)
            };
            if (file[84] == 'D' && file[85] == 'X' && file[86] == 'T')
            {
                // The last FourCC character gives the type, so "DXT1" becomes 1 and "DXT5" 5; any
                // other digit gives a type that GetDDSDataLength sizes as 0 and DecodeDDS returns
                // null for.
                info.type = file[87] - '0';
            }
            else
            {
                int bits = BitConverter.ToInt32(file, 88);
                // Uncompressed files are told apart by bit count alone: 32 is read as B,G,R,A, 16
                // as L,A and 8 as P8; other counts give type 0 and a null bitmap.
                info.type = bits == 32 ? -43 : bits == 16 ? -13 : bits == 8 ? -23 : 0;
            }
            info.length = GetDDSDataLength(info.w, info.h, info.type);
            byte[] data = new byte[info.length];
            // A file shorter than the expected size leaves the rest of data at zero, so the
            // missing pixels decode from zero bytes.
            Array.Copy(file, 128, data, 0, Math.Min(info.length, file.Length - 128));
            return DecodeDDS(data, info);
        }

        /// <summary>
        /// Writes the 128-byte header LoadDDS reads, then data exactly as given, so data must
        /// already be encoded for info.type.
        /// </summary>
        public static void SaveDDS(byte[] data, IMGINFO info, string fname)
        {
            bool dxt = info.type == 1 || info.type == 5;
            int bits = info.type == -43 ? 32 : info.type == -13 ? 16 : 8;
            BinaryWriter bw = new BinaryWriter(File.Create(fname));
            bw.Write(0x20534444); // "DDS "
            bw.Write(124);
            // caps, height, width, pixel format, and the linear size or the pitch
            bw.Write(0x1007 | (dxt ? 0x80000 : 0x8));
            bw.Write(info.h);
            bw.Write(info.w);
            // Compressed files store the whole data length, others the bytes of one row: 64 wide
            // at 32 bits gives 256.
            bw.Write(dxt ? data.Length : info.w * bits / 8);
            bw.Write(new byte[4 + 4 + 44]); // depth, mip count (no mips are written), reserved
            bw.Write(32);
            // pixel format flags: FourCC; RGB with alpha; luminance with alpha; luminance
            bw.Write(dxt ? 0x4 : info.type == -43 ? 0x41 : info.type == -13 ? 0x20001 : 0x20000);
            // Adding (type - 1) * 0x1000000 raises the last character by 4, turning "DXT1" into
            // "DXT5".
            bw.Write(dxt ? 0x31545844 + (info.type - 1) * 0x1000000 : 0); // "DXT1", "DXT5"
            bw.Write(dxt ? 0 : bits);
            if (info.type == -43)
            {
                // Red, green, blue and alpha masks that match the B,G,R,A byte order of type -43.
                bw.Write(0xFF0000);
                bw.Write(0xFF00);
                bw.Write(0xFF);
                bw.Write(unchecked((int)0xFF000000));
            }
            else
            {
                // For L and LA the luminance mask 0xFF is the first byte, and LA's alpha mask
                // 0xFF00 the second.
                bw.Write(dxt ? 0 : 0xFF);
                bw.Write(0);
                bw.Write(0);
                bw.Write(info.type == -13 ? 0xFF00 : 0);
            }
            bw.Write(0x1000); // caps: texture
            // The last caps fields and a reserved field, which bring the header to 128 bytes.
            bw.Write(new byte[16]);
            bw.Write(data);
            bw.Close();
        }

        /// <summary>
        /// The four colours of a BC1 block from its two RGB565 end points. In a DXT1 block whose
        /// first end point is not greater, the third is the mean and the fourth transparent black.
        /// </summary>
        private static int[] Palette(int c0, int c1, bool dxt1)
        {
            int[] a = Rgb565(c0);
            int[] b = Rgb565(c1);
            int[] pal = new int[4];
            pal[0] = Argb(255, a[0], a[1], a[2]);
            pal[1] = Argb(255, b[0], b[1], b[2]);
            if (c0 > c1 || !dxt1)
            {
                // Four-colour form: thirds between the end points, so red end points 255 and 0
                // give 170 and 85.
                pal[2] = Argb(255, (2 * a[0] + b[0]) / 3, (2 * a[1] + b[1]) / 3, (2 * a[2] + b[2]) / 3);
                pal[3] = Argb(255, (a[0] + 2 * b[0]) / 3, (a[1] + 2 * b[1]) / 3, (a[2] + 2 * b[2]) / 3);
            }
            else
            {
                pal[2] = Argb(255, (a[0] + b[0]) / 2, (a[1] + b[1]) / 2, (a[2] + b[2]) / 2);
                pal[3] = 0;
            }
            return pal;
        }

        /// <summary>
        /// The eight levels of a BC3 alpha block from its two end points.
        /// </summary>
        private static int[] AlphaLevels(int a0, int a1)
        {
            int[] lv = new int[8];
            lv[0] = a0;
            lv[1] = a1;
            for (int i = 2; i < 8; i++)
            {
                // With a0 > a1 the six middle levels are sevenths between them: 255 and 0 give
                // 218, 182, 145, 109, 72, 36. Otherwise four levels at fifths, then 0 and 255.
                lv[i] = a0 > a1 ? ((8 - i) * a0 + (i - 1) * a1) / 7 : i < 6 ? ((6 - i) * a0 + (i - 1) * a1) / 5 : i == 6 ? 0 : 255;
            }
            return lv;
        }

        /// <summary>
        /// Writes one block, read at offset o, into px with its corner at (x0, y0); a DXT5 block is
        /// 8 bytes of alpha followed by an 8-byte colour block.
        /// </summary>
        private static void DecodeBlock(byte[] d, int o, int type, int[] px, int w, int h, int x0, int y0)
        {
            int[] alpha = null;
            ulong abits = 0;
            if (type == 5)
            {
                alpha = AlphaLevels(d[o], d[o + 1]);
                for (int k = 0; k < 6; k++)
                {
                    // The six index bytes are joined little-endian into 48 bits, three bits a
                    // pixel, pixel i at bits 3i.
                    abits |= (ulong)d[o + 2 + k] << (8 * k);
                }
                o += 8;
            }
            // DXT5 colour blocks always use the four-colour palette; only DXT1 can switch to three
            // colours and transparency.
            int[] pal = Palette(d[o] | d[o + 1] << 8, d[o + 2] | d[o + 3] << 8, type == 1);
            uint bits = BitConverter.ToUInt32(d, o + 4);
            for (int i = 0; i < 16; i++)
            {
                int x = x0 + i % 4;
                int y = y0 + i / 4;
                // Pixels of edge blocks that fall outside the image are dropped.
                if (x >= w || y >= h)
                {
                    continue;
                }
                int c = pal[(bits >> (2 * i)) & 3];
                if (alpha != null)
                {
                    // Keeps the palette's RGB and replaces its alpha with the block's alpha level.
                    c = c & 0xFFFFFF | alpha[(abits >> (3 * i)) & 7] << 24;
                }
                px[y * w + x] = c;
            }
        }

        /// <summary>
        /// A plain block compressor: the end points are the two colours of the block that lie
        /// farthest apart, and each pixel takes the nearest colour of the palette. A DXT1 block
        /// with a pixel under half alpha uses the three-colour palette and marks it transparent.
        /// </summary>
        private static void EncodeBlock(int[] block, int type, byte[] d, int o)
        {
            if (type == 5)
            {
                int amax = 0;
                int amin = 255;
                foreach (int c in block)
                {
                    amax = Math.Max(amax, (c >> 24) & 0xFF);
                    amin = Math.Min(amin, (c >> 24) & 0xFF);
                }
                // amax goes first so a block with varying alpha uses eight levels; when all alphas
                // are equal, both end points match, the six-level form applies and every pixel
                // picks index 0.
                int[] lv = AlphaLevels(amax, amin);
                ulong abits = 0;
                for (int i = 0; i < 16; i++)
                {
                    abits |= (ulong)Nearest(lv, 8, (block[i] >> 24) & 0xFF) << (3 * i);
                }
                d[o] = (byte)amax;
                d[o + 1] = (byte)amin;
                for (int k = 0; k < 6; k++)
                {
                    d[o + 2 + k] = (byte)(abits >> (8 * k));
                }
                o += 8;
            }
            bool transparent = false;
            int best = -1;
            int c0 = 0;
            int c1 = 0;
            // Tries every pair, each pixel with itself too; best starts at -1, so even a
            // single-colour block sets both end points. Distance ignores alpha.
            for (int i = 0; i < 16; i++)
            {
                transparent |= type == 1 && (block[i] >> 24 & 0xFF) < 128;
                for (int j = i; j < 16; j++)
                {
                    int dist = Distance(block[i], block[j]);
                    if (dist > best)
                    {
                        best = dist;
                        c0 = To565(block[i]);
                        c1 = To565(block[j]);
                    }
                }
            }
            // Orders the end points for the form Palette picks: c0 <= c1 gives three colours and
            // transparent black, c0 > c1 four colours. DXT5 ignores the order.
            if (transparent ? c0 > c1 : c0 < c1)
            {
                int t = c0;
                c0 = c1;
                c1 = t;
            }
            int[] pal = Palette(c0, c1, type == 1);
            uint bits = 0;
            for (int i = 0; i < 16; i++)
            {
                // Pixels under half alpha take index 3, transparent black; the rest choose among
                // the first three entries only, so no opaque pixel lands on index 3.
                uint idx = transparent && (block[i] >> 24 & 0xFF) < 128 ? 3u : (uint)Nearest(pal, transparent ? 3 : 4, block[i]);
                bits |= idx << (2 * i);
            }
            // End points are stored little-endian, then the 32 index bits, pixel i at bits 2i.
            d[o] = (byte)c0;
            d[o + 1] = (byte)(c0 >> 8);
            d[o + 2] = (byte)c1;
            d[o + 3] = (byte)(c1 >> 8);
            BitConverter.GetBytes(bits).CopyTo(d, o + 4);
        }

        /// <summary>
        /// The first of the first count entries nearest to v. Alpha levels (0 to 255) compare as
        /// the blue channel does.
        /// </summary>
        private static int Nearest(int[] pal, int count, int v)
        {
            int idx = 0;
            for (int i = 1; i < count; i++)
            {
                // Strictly less, so on a tie the lower index wins.
                if (Distance(pal[i], v) < Distance(pal[idx], v))
                {
                    idx = i;
                }
            }
            return idx;
        }

        private static int Distance(int a, int b)
        {
            // Squared RGB distance; the alpha byte is not compared.
            int r = ((a >> 16) & 0xFF) - ((b >> 16) & 0xFF);
            int g = ((a >> 8) & 0xFF) - ((b >> 8) & 0xFF);
            int bl = (a & 0xFF) - (b & 0xFF);
            return r * r + g * g + bl * bl;
        }

        private static int To565(int c)
        {
            // Keeps the top 5, 6 and 5 bits of red, green and blue: 0xFF8040 gives 31, 32 and 8,
            // packed as 0xFC08.
            return ((c >> 19) & 0x1F) << 11 | ((c >> 10) & 0x3F) << 5 | (c >> 3) & 0x1F;
        }

        private static int[] Rgb565(int c)
        {
            int r = (c >> 11) & 0x1F;
            int g = (c >> 5) & 0x3F;
            int b = c & 0x1F;
            // Repeats the top bits into the low ones so the full range maps back to 0–255: 31
            // gives 248 | 7 = 255, 0 stays 0.
            return new int[] { r << 3 | r >> 2, g << 2 | g >> 4, b << 3 | b >> 2 };
        }

        private static int Argb(int a, int r, int g, int b)
        {
            return a << 24 | r << 16 | g << 8 | b;
        }
    }
}
