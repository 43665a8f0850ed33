/*
 * These tests check the texture jobs of IFFLOADER on the Sample archive. They decode each mip
 * level and each format to a Bitmap and export DDS, PNG and BMP. They also cover CheckIMPImg's
 * answer before an import, and importing pictures and DDS files. Checker's pictures come back
 * exact through DXT1, so an import can be compared pixel by pixel with AssertSame.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using NBA2K12TEXTUREEDITOR;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The texture jobs through IFFLOADER: view with mip levels, export, import.
    /// </summary>
    public class TextureTests
    {
        /// <summary>
        /// These are the expected colours of levels 0 to 3, in the same order as
        /// IffBuilder.LevelColours.
        /// </summary>
        private static readonly Color[] LevelColours = { Color.Red, Color.FromArgb(0, 255, 0), Color.Blue, Color.White };

        private static void AssertSame(Bitmap expected, Bitmap actual)
        {
            // Pixels are compared as ARGB ints, because Color equality also compares names and a
            // named colour would not equal the same value from a Bitmap.
            Assert.Equal(expected.Size, actual.Size);
            for (int y = 0; y < expected.Height; y++)
            {
                for (int x = 0; x < expected.Width; x++)
                {
                    Assert.Equal(expected.GetPixel(x, y).ToArgb(), actual.GetPixel(x, y).ToArgb());
                }
            }
        }

        /// <summary>
        /// A 64x64 picture of white and dark 2x2 squares: two colours a block, which DXT1 keeps
        /// exactly, a transparent dark with its 1-bit alpha.
        /// </summary>
        internal static string Checker(Color dark)
        {
            Bitmap bmp = new Bitmap(64, 64, PixelFormat.Format32bppArgb);
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    // Squares alternate every 2 pixels, so (0, 0) is dark and (2, 0) is white.
                    bmp.SetPixel(x, y, (x / 2 + y / 2) % 2 == 0 ? dark : Color.White);
                }
            }
            // GetTempFileName creates an empty file, and adding .png gives a new path for the
            // picture.
            string path = Path.GetTempFileName() + ".png";
            bmp.Save(path, ImageFormat.Png);
            return path;
        }

        [Fact]
        public void ViewShowsEachMipLevelFromItsOwnAddress()
        {
            IFFLOADER iff = IffBuilder.Open(IffBuilder.Sample().Write(true));
            Assert.Equal(3, iff.GetSelectImgMaxMip(0));
            for (int level = 0; level <= 3; level++)
            {
                Bitmap bmp = iff.SelectChunk(0, level);
                Assert.Equal(64 >> level, bmp.Width);
                Assert.Equal(64 >> level, bmp.Height);
                // The builder fills each level with one colour, so the last pixel shows whether
                // the level was read from its own offset.
                Assert.Equal(LevelColours[level].ToArgb(), bmp.GetPixel(bmp.Width - 1, bmp.Height - 1).ToArgb());
                Assert.Equal(string.Format("{0}x{0} DXT1", 64 >> level), iff.GetImgChunkInfo(0, level));
            }
            // A level past the last one shows the last one.
            Bitmap last = iff.SelectChunk(0, 4);
            // Level 4 falls back to level 3, so the width stays 8.
            Assert.Equal(8, last.Width);
            Assert.Equal(LevelColours[3].ToArgb(), last.GetPixel(7, 7).ToArgb());
            Assert.Equal("8x8 DXT1", iff.GetImgChunkInfo(0, 4));
        }

        [Fact]
        public void ViewDecodesRgbaAndDxt5()
        {
            IFFLOADER iff = IffBuilder.Open(IffBuilder.Sample().Write(true));
            Bitmap rgba = iff.SelectChunk(1, 0);
            Assert.Equal("16x16 RGBA", iff.GetImgChunkInfo(1, 0));
            for (int i = 0; i < 256; i++)
            {
                // The builder wrote bytes B, G, R, A row by row, so for i = 17 the pixel (1, 1) is
                // A 16, R 119, G 238, B 17.
                Assert.Equal(Color.FromArgb(i & 0xF0, i * 7 & 0xFF, 255 - i, i), rgba.GetPixel(i % 16, i / 16));
            }
            Bitmap dxt5 = iff.SelectChunk(2, 0);
            Assert.Equal("16x16 DXT5", iff.GetImgChunkInfo(2, 0));
            // Pixel (15, 15) is in the last of the sixteen 4x4 blocks, so the whole texture was
            // decoded.
            Assert.Equal(Color.FromArgb(185, 170, 170, 170), dxt5.GetPixel(15, 15));
        }

        [Fact]
        public void ExportWritesDdsPngAndBmp()
        {
            IFFLOADER iff = IffBuilder.Open(IffBuilder.Sample().Write(true));
            string stem = Path.GetTempFileName();
            foreach (int id in new[] { 0, 1, 2 })
            {
                iff.SaveIMG(id, stem + ".dds");
                AssertSame(iff.SelectChunk(id, 0), IMGDECODE.LoadDDS(stem + ".dds"));
                // CheckIMPImg answers 0 for a DDS of the texture's own size and format.
                Assert.Equal(0, iff.CheckIMPImg(id, stem + ".dds"));
            }
            iff.SaveIMG(1, stem + ".png");
            AssertSame(iff.SelectChunk(1, 0), new Bitmap(stem + ".png"));
            iff.SaveIMG(0, stem + ".bmp");
            // Level 0 is red, so a pixel well inside shows that the BMP holds level 0.
            Assert.Equal(Color.Red.ToArgb(), new Bitmap(stem + ".bmp").GetPixel(5, 5).ToArgb());
        }

        [Fact]
        public void CheckTellsPictureSizeAndFormat()
        {
            IFFLOADER iff = IffBuilder.Open(IffBuilder.Sample().Write(true));
            string text = Path.GetTempFileName() + ".png";
            File.WriteAllText(text, "no picture");
            // The text file is not a picture, so the answer is -1.
            Assert.Equal(-1, iff.CheckIMPImg(0, text));
            // A 64x64 PNG against the 64x64 DXT1 texture gives 1.
            Assert.Equal(1, iff.CheckIMPImg(0, Checker(Color.Black)));
            string dds = Path.GetTempFileName() + ".dds";
            iff.SaveIMG(2, dds);
            // The 16x16 DXT5 file gives 2 against the 64x64 texture and 1 against the 16x16 RGBA
            // one.
            Assert.Equal(2, iff.CheckIMPImg(0, dds));
            Assert.Equal(1, iff.CheckIMPImg(1, dds));
        }

        [Fact]
        public void ImportReencodesAPictureWithItsMips()
        {
            string path = IffBuilder.Sample().Write(true);
            IFFLOADER iff = IffBuilder.Open(path);
            string png = Checker(Color.Black);
            iff.ImpImg(0, png);
            AssertSame(new Bitmap(png), iff.SelectChunk(0, 0));
            // Level 1 no longer has its old colour, so the import also rebuilt the mips.
            Assert.NotEqual(LevelColours[1].ToArgb(), iff.SelectChunk(0, 1).GetPixel(0, 0).ToArgb());

            // A .dds of the same format and size is copied as it is.
            string dds = Path.GetTempFileName() + ".dds";
            iff.SaveIMG(0, dds);
            // The first archive was never saved, so reopening the path gives the old texture.
            IFFLOADER other = IffBuilder.Open(path);
            Assert.Equal(0, other.CheckIMPImg(0, dds));
            other.ImpImg(0, dds);
            AssertSame(new Bitmap(png), other.SelectChunk(0, 0));
            // Level 3 matches too, so the DDS's mips were copied with it.
            Assert.Equal(iff.SelectChunk(0, 3).GetPixel(0, 0), other.SelectChunk(0, 3).GetPixel(0, 0));
        }

        [Fact]
        public void ImportKeepsTransparentPixelsOfDxt1()
        {
            IFFLOADER iff = IffBuilder.Open(IffBuilder.Sample().Write(true));
            // DXT1's 1-bit alpha keeps the transparent squares at alpha 0.
            iff.ImpImg(0, Checker(Color.Transparent));
            Bitmap bmp = iff.SelectChunk(0, 0);
            Assert.Equal(0, bmp.GetPixel(0, 0).A);
            // The white squares stay opaque white.
            Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(2, 0).ToArgb());
        }
    }
}
