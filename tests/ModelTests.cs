/*
 * These tests check the mesh jobs of IFFLOADER on the Sample model chunk, a square and a triangle.
 * They cover the list and info text and the preview array from SelectMeshView. They also cover the
 * N2KM export, read back with BigEndianReader, and ImpModel. An edited export must import, survive
 * Save and a reload, and be refused without change when its counts differ.
 */
using System;
using System.IO;
using NBA2K12TEXTUREEDITOR;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The model jobs through IFFLOADER: mesh list and info, preview data, N2KM export and import.
    /// </summary>
    public class ModelTests
    {
        /// <summary>
        /// This follows IffBuilder's UV encoding, a truncated short of v / 4 * 32767 read back over
        /// 32767. For example, Uv(-1) is -8191 / 32767, about -0.24998.
        /// </summary>
        private static float Uv(float v)
        {
            return (int)(v / 4 * 32767) / 32767f;
        }

        /// <summary>
        /// N2KM floats are big-endian, so the little-endian bytes from BitConverter are reversed.
        /// </summary>
        private static void PutB(byte[] b, int at, float v)
        {
            byte[] bytes = BitConverter.GetBytes(v);
            Array.Reverse(bytes);
            bytes.CopyTo(b, at);
        }

        [Fact]
        public void MeshListAndInfo()
        {
            IFFLOADER iff = IffBuilder.Open(IffBuilder.Sample().Write(true));
            Assert.Equal(new[] { "00000C0C" }, iff.GetMeshList());
            // Each mesh gives its vertex, triangle and UV-set counts, each followed by a space.
            Assert.Equal("顶点:4 三角形:2 UV:1 顶点:3 三角形:1 UV:2 ", iff.SelectMeshInfo(0));
        }

        [Fact]
        public void PreviewDataIsScaledCentredAndMirrored()
        {
            IFFLOADER iff = IffBuilder.Open(IffBuilder.Sample().Write(true));
            float[] view = iff.SelectMeshView(0);
            // The square's 2 triangles and the triangle's 1 give 3 triangles, each with 3 corners
            // of 8 floats: position, normal and UV.
            Assert.Equal((2 + 1) * 3 * 8, view.Length);
            // the square's first corner (-1, -1, 0); bounds (-1, -1, 0) to (1, 1, 1), scale 5
            Assert.Equal(new[] { 5f, -5f, -2.5f, 0f, 0f, 1f, Uv(-1), Uv(-1) }, new ArraySegment<float>(view, 0, 8));
            // the triangle's last corner (0, 1, 1)
            Assert.Equal(new[] { 0f, 5f, 2.5f, 0f, 0f, 1f, Uv(0), Uv(1) }, new ArraySegment<float>(view, 64, 8));
        }

        [Fact]
        public void ExportWritesOneBlockPerMeshAndUvSet()
        {
            IFFLOADER iff = IffBuilder.Open(IffBuilder.Sample().Write(true));
            string n2km = Path.GetTempFileName();
            iff.SaveModle(0, n2km);
            BigEndianReader br = new BigEndianReader(File.OpenRead(n2km));
            // These three ints are read in little-endian order. Three blocks means the square's
            // one UV set plus the triangle's two.
            Assert.Equal(new[] { 0x4D4B32, 3, 20 }, new[] { br.ReadInt32(), br.ReadInt32(), br.ReadInt32() });
            // Each block header is big-endian: mesh 0, UV set 0, 4 vertices, 2 triangles.
            Assert.Equal(new[] { 0, 0, 4, 2 }, new[] { br.ReadBInt32(), br.ReadBInt32(), br.ReadBInt32(), br.ReadBInt32() });
            Assert.Equal(new VT3(-1, -1, 0), br.ReadBVT3());
            Assert.Equal(new VT2(Uv(-1), Uv(-1)), br.ReadBVT2());
            // Each vertex record is 20 bytes, a VT3 and a VT2, so this skips the square's other
            // three vertices.
            br.BaseStream.Position += 3 * 20;
            FaceIDX[] faces = br.ReadFaceIDXs(2);
            // The second face matches the index list 0, 1, 2, 0, 2, 3.
            Assert.Equal(new FaceIDX(0, 2, 3), faces[1]);
            Assert.Equal(new[] { 1, 0, 3, 1 }, new[] { br.ReadBInt32(), br.ReadBInt32(), br.ReadBInt32(), br.ReadBInt32() });
            // This skips three vertices and one 6-byte face of mesh 1's UV set 0 block.
            br.BaseStream.Position += 3 * 20 + 6;
            Assert.Equal(new[] { 1, 1, 3, 1 }, new[] { br.ReadBInt32(), br.ReadBInt32(), br.ReadBInt32(), br.ReadBInt32() });
            br.BaseStream.Position += 12;
            // After skipping the position, set 1 of the triangle's first vertex (0, 0) gives u =
            // (0 + 1) / 4.
            Assert.Equal(new VT2(Uv(1), Uv(0)), br.ReadBVT2());
            // Two vertex records and one face remain, and the file ends after them.
            Assert.Equal(br.BaseStream.Length, br.BaseStream.Position + 2 * 20 + 6);
            br.Close();
        }

        [Fact]
        public void ImportChangesTheMeshAndSurvivesSave()
        {
            string path = IffBuilder.Sample().Write(true);
            IFFLOADER iff = IffBuilder.Open(path);
            string n2km = Path.GetTempFileName();
            iff.SaveModle(0, n2km);
            byte[] file = File.ReadAllBytes(n2km);
            // The offset 12 + 16 skips the file header and the block header.
            PutB(file, 12 + 16, -2);           // the square's first x
            // The square's block takes 108 bytes: a 16-byte header, 4 × 20 bytes of vertices and 2
            // × 6 bytes of faces. The extra 12 bytes skip the position.
            PutB(file, 12 + 108 + 16 + 12, 0.5f); // the triangle's first u of UV set 0
            File.WriteAllBytes(n2km, file);

            Assert.Equal("导入成功", iff.ImpModel(0, n2km));
            float[] view = iff.SelectMeshView(0);
            // min x is now -2, so the centre moves: -2 * -5 - 2.5
            Assert.Equal(7.5f, view[0]);
            // The triangle's first corner starts at 48, after the square's 6 corners of 8 floats,
            // and 6 is its u.
            Assert.Equal(0.5f, view[48 + 6]);
            iff.Save();
            float[] reloaded = IffBuilder.Open(path).SelectMeshView(0);
            for (int i = 0; i < view.Length; i++)
            {
                // UVs are kept as 16-bit fractions of 32767, so 0.5 can come back as 16383/32767;
                // four decimals allow for that.
                Assert.Equal(view[i], reloaded[i], 4);
            }
        }

        [Fact]
        public void ImportOfOtherCountsReturnsTheMessageAndChangesNothing()
        {
            IFFLOADER iff = IffBuilder.Open(IffBuilder.Sample().Write(true));
            string n2km = Path.GetTempFileName();
            iff.SaveModle(0, n2km);
            byte[] file = File.ReadAllBytes(n2km);
            // The x is changed too, so a wrongly accepted import would show in the view.
            PutB(file, 12 + 16, -2);
            // Byte 23 is the low byte of the big-endian vertex count in the first block header,
            // which changes 4 to 5.
            file[12 + 11] = 5; // the square's vertex count
            File.WriteAllBytes(n2km, file);
            float[] before = iff.SelectMeshView(0);
            string answer = iff.ImpModel(0, n2km);
            Assert.Contains("5", answer);
            Assert.NotEqual("导入成功", answer);
            Assert.Equal(before, iff.SelectMeshView(0));
        }
    }
}
