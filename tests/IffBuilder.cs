using System;
using System.Collections.Generic;
using System.IO;
using NBA2K12TEXTUREEDITOR;

namespace Tests
{
    /// <summary>
    /// Builds the .iff files of the editor's tests (layout: shared/DESIGN.md): file type 69, an
    /// info and a data section, both compressed with ZLib.compress2 or both raw (or a raw info
    /// section before a compressed data section), then tail bytes.
    /// Sample() holds a 64x64 DXT1 texture with 3 mips in the data section (id 0), a 16x16 RGBA
    /// one in the info section (id 1), and a model chunk with a 16x16 DXT5 texture (id 2) and two
    /// meshes: a square of 4 vertices and 2 triangles, and a triangle with 2 UV sets.
    /// </summary>
    internal class IffBuilder
    {
        public const int ModelInfo = 0x500;
        public const int ModelData = 0x1000;
        public const int Mesh0 = ModelInfo + 0x200;
        public byte[] Info = new byte[0x900];
        public byte[] Data = new byte[0x1400];
        public byte[] Tail = { 0x54, 0x41, 0x49, 0x4C, 1, 2, 3 };
        public uint Magic = 0x94EF3BFF;
        private readonly List<int[]> chunks = new List<int[]>();

        /// <summary>Colours of the DXT1 texture's levels 0 to 3.</summary>
        public static readonly int[] LevelColours = { 0xF800, 0x07E0, 0x001F, 0xFFFF };

        public static IffBuilder Sample()
        {
            IffBuilder b = new IffBuilder();
            b.Chunk(0x0A0A, 0x5C369069, 0, 0);
            b.Chunk(0x0B0B, 0x5C369069, 0x80);
            b.Chunk(0x0C0C, unchecked((int)0xE26C9B5D), ModelInfo, ModelData);
            b.TexInfo(0, "DXT1", 1, 64, 64, 1);
            int at = 0;
            for (int level = 0; level < 4; level++)
            {
                for (int n = 0; n < (64 >> level) * (64 >> level) / 16; n++, at += 8)
                {
                    Put(b.Data, at, LevelColours[level]);
                }
            }
            b.TexInfo(0x80, "\x15\0\0\0", 0, 16, 16, 5);
            for (int i = 0; i < 256; i++)
            {
                // B, G, R, A
                Put(b.Info, 0xF8 + i * 4, i | (255 - i) << 8 | (i * 7 & 0xFF) << 16 | (i & 0xF0) << 24);
            }
            Put(b.Info, ModelInfo + 0x20, 1, 0x100 - 0x23);
            b.TexInfo(ModelInfo + 0x100, "DXT5", 0, 16, 16, 1);
            // Alpha end points 200 and 100, colour end points white and black, every pixel on the
            // third entry of both: alpha 185, grey 170.
            ulong alphaBits = 0;
            for (int i = 0; i < 16; i++)
            {
                alphaBits |= 2UL << (3 * i);
            }
            for (int n = 0; n < 16; n++)
            {
                BitConverter.GetBytes(alphaBits << 16 | 100 << 8 | 200).CopyTo(b.Data, ModelData + n * 16);
                Put(b.Data, ModelData + n * 16 + 8, 0xFFFF, unchecked((int)0xAAAAAAAA));
            }
            Put(b.Info, ModelInfo + 0x44, 2, 0x200 - 0x47);
            b.Mesh(Mesh0, 4, 2, 1, 0x100, 0x180, -1, -1, 0, 1, 1, 0);
            b.Mesh(Mesh0 + 0xE0, 3, 1, 2, 0x200, 0x280, 0, 0, 1, 1, 1, 1);
            float[] square = { -1, -1, 0, 1, -1, 0, 1, 1, 0, -1, 1, 0 };
            float[] triangle = { 0, 0, 1, 1, 0, 1, 0, 1, 1 };
            b.Vertices(ModelData + 0x100, square, 1);
            b.Vertices(ModelData + 0x200, triangle, 2);
            Put16(b.Data, ModelData + 0x180, 0, 1, 2, 0, 2, 3);
            Put16(b.Data, ModelData + 0x280, 0, 1, 2);
            return b;
        }

        public void Chunk(int id, int type, params int[] adrs)
        {
            List<int> entry = new List<int> { id, type, adrs.Length };
            entry.AddRange(adrs);
            chunks.Add(entry.ToArray());
        }

        private void TexInfo(int at, string format, int mips, int w, int h, int p)
        {
            for (int i = 0; i < 4; i++)
            {
                Info[at + 8 + i] = (byte)format[i];
            }
            Info[at + 0x67] = (byte)mips;
            Put16(Info, at + 0x68, w, h);
            Put(Info, at + 0x74, p);
        }

        private void Mesh(int at, int vn, int fn, int uvn, int vb, int ib, params float[] bounds)
        {
            Put(Info, at, vn, fn, uvn, vb, ib);
            for (int i = 0; i < 6; i++)
            {
                BitConverter.GetBytes(bounds[i]).CopyTo(Info, at + 0x14 + i * 4);
            }
        }

        /// <summary>
        /// Position, normal (0, 0, 1), and per UV set (x + set, y) / 4 of the position's x and y.
        /// </summary>
        private void Vertices(int at, float[] xyz, int uvn)
        {
            for (int v = 0; v < xyz.Length / 3; v++)
            {
                for (int i = 0; i < 3; i++, at += 4)
                {
                    BitConverter.GetBytes(xyz[v * 3 + i]).CopyTo(Data, at);
                }
                Put16(Data, at, 0, 0, 32767);
                at += 6;
                for (int k = 0; k < uvn; k++, at += 4)
                {
                    Put16(Data, at, (int)((xyz[v * 3] + k) / 4 * 32767), (int)(xyz[v * 3 + 1] / 4 * 32767));
                }
            }
        }

        public static void Put(byte[] b, int at, params int[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                BitConverter.GetBytes(values[i]).CopyTo(b, at + i * 4);
            }
        }

        private static void Put16(byte[] b, int at, params int[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                BitConverter.GetBytes((short)values[i]).CopyTo(b, at + i * 2);
            }
        }

        private static byte[] BE(int v)
        {
            byte[] b = BitConverter.GetBytes(v);
            Array.Reverse(b);
            return b;
        }

        private static byte[] Section(byte[] raw, bool zlib)
        {
            if (!zlib)
            {
                return raw;
            }
            byte[] packed = new byte[raw.Length + 64];
            int len = packed.Length;
            ZLib.compress2(packed, ref len, raw, raw.Length, ZLibCompressionLevel.Z_BEST_COMPRESSION);
            MemoryStream ms = new MemoryStream();
            ms.Write(BE(0x5A4C4942), 0, 4);
            ms.Write(BE(raw.Length), 0, 4);
            ms.Write(BE(len + 16), 0, 4);
            ms.Write(new byte[4], 0, 4);
            ms.Write(packed, 0, len);
            return ms.ToArray();
        }

        /// <summary>
        /// Writes the file to a new temporary path and returns the path.
        /// </summary>
        public string Write(bool zlib, bool rawInfo = false)
        {
            byte[] info = Section(Info, zlib && !rawInfo);
            byte[] data = Section(Data, zlib);
            int table = 0x60 + 4 * chunks.Count;
            int infoAdr = table;
            foreach (int[] c in chunks)
            {
                infoAdr += c.Length * 4;
            }
            int dataAdr = infoAdr + info.Length;
            byte[] file = new byte[dataAdr + data.Length + Tail.Length];
            BE((int)Magic).CopyTo(file, 0);
            BE(dataAdr + data.Length).CopyTo(file, 8);
            Put(file, 0x10, 2, 0, chunks.Count, 69);
            Put(file, 0x34, infoAdr, info.Length);
            Put(file, 0x54, dataAdr, data.Length);
            foreach (int[] c in chunks)
            {
                Put(file, table, c);
                table += c.Length * 4;
            }
            info.CopyTo(file, infoAdr);
            data.CopyTo(file, dataAdr);
            Tail.CopyTo(file, dataAdr + data.Length);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".iff");
            File.WriteAllBytes(path, file);
            return path;
        }

        public static IFFLOADER Open(string path)
        {
            IFFLOADER iff = new IFFLOADER();
            Xunit.Assert.Equal("成功", iff.LoadIFFFile(path, false));
            return iff;
        }
    }
}
