/*
 * These tests cover the archive jobs of IFFLOADER on files from IffBuilder. Loading reports the
 * file type and the chunk lists, and returns a format string for other magics. Saving keeps an
 * edit and the bytes after the data section. Raw export writes each section decompressed. Each
 * test writes its own temporary archive.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using NBA2K12TEXTUREEDITOR;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The archive jobs through IFFLOADER: open, save as and save, export raw sections.
    /// </summary>
    public class ArchiveTests
    {
        [Fact]
        public void OpenReadsTheChunksAndTellsOtherFormats()
        {
            IFFLOADER iff = IffBuilder.Open(IffBuilder.Sample().Write(true));
            // The builder writes file type 69 as an int, and 69 is 0x45, so FileType comes back as
            // hex text.
            Assert.Equal("45", iff.FileType);
            Assert.Equal(3, iff.GetList().Length);
            // Only the 0x0C0C chunk, whose type differs from the two texture chunks, is listed as
            // a mesh.
            Assert.Single(iff.GetMeshList());

            IffBuilder other = IffBuilder.Sample();
            // With another magic, LoadIFFFile returns a string instead of loading the file.
            other.Magic = 0x305098F0;
            Assert.Equal("adformat", new IFFLOADER().LoadIFFFile(other.Write(true), false));
            other.Magic = 0x12345678;
            Assert.Equal("格式未知", new IFFLOADER().LoadIFFFile(other.Write(true), false));
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void SaveAsAndSaveKeepTheChangeAndTheTail(bool zlib, bool rawInfo)
        {
            IffBuilder sample = IffBuilder.Sample();
            string path = sample.Write(zlib, rawInfo);
            IFFLOADER iff = IffBuilder.Open(path);
            // Importing over texture 0 makes the saved bytes differ from the input file.
            iff.ImpImg(0, TextureTests.Checker(Color.Black));

            string copy = Path.GetTempFileName();
            iff.Save(copy);
            byte[] saved = File.ReadAllBytes(copy);
            IFFLOADER reopened = IffBuilder.Open(copy);
            Assert.Equal(Color.Black.ToArgb(), reopened.SelectChunk(0, 0).GetPixel(0, 0).ToArgb());
            reopened.ExpRawData();
            // Texture 0 lives in the data section, so the info section must come back unchanged.
            Assert.Equal(sample.Info, File.ReadAllBytes(copy + ".000"));
            Assert.Equal(sample.Tail, saved.Skip(saved.Length - sample.Tail.Length));
            // Save with no path writes back to the opened file and must match Save(copy) byte for
            // byte.
            iff.Save();
            Assert.Equal(saved, File.ReadAllBytes(path));
        }

        [Fact]
        public void ExportRawWritesTheDecompressedSections()
        {
            IffBuilder sample = IffBuilder.Sample();
            string path = sample.Write(true);
            // The suffix .000 names the info section and .100 names the data section.
            IffBuilder.Open(path).ExpRawData();
            Assert.Equal(sample.Info, File.ReadAllBytes(path + ".000"));
            Assert.Equal(sample.Data, File.ReadAllBytes(path + ".100"));
        }
    }
}
