/*
 * A Windows Forms editor for IFF archives: opening a file loads it into a shared archive object,
 * fills the image and mesh lists from it, and each selection, import or export then works through
 * that object by list index. Images are shown in the picture box at an optional mip level, and
 * meshes and textures go to a single preview window that is created on demand and reopened after
 * it is closed. The list handlers rely on iff being set, which holds because the lists are filled
 * only after a successful load. The file also defines endian-aware reader and writer classes built
 * on BinaryReader and BinaryWriter, and the small vector and face-index structs they read and
 * write.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;
using System.IO;
using DXRender_4;

namespace NBA2K12TEXTUREEDITOR
{
    /// <summary>
    /// The editor's window: the archive menu, the image panel and the mesh panel, with the
    /// preview window for meshes.
    /// </summary>
    public partial class Form1 : Form
    {
        /// <summary>
        /// The archive from the last successful OpenFile call. It is null until then, which is why
        /// the menu handlers test it before acting.
        /// </summary>
        private COMMONIFF iff;
        /// <summary>
        /// The preview window, created lazily by Preview. It may still refer to a window the user
        /// has closed, so it is checked with IsDisposed before reuse.
        /// </summary>
        private RenderFace render;

        public Form1()
        {
            InitializeComponent();
        }

        internal void OpenFile(string path)
        {
            IFFLOADER loader = new IFFLOADER();
            // Any returned string other than the success text is shown to the user as the error,
            // and the method returns with the previous archive and lists left as they were.
            string result = loader.LoadIFFFile(path, false);
            if (result != "成功")
            {
                MessageBox.Show(result, Properties.Resources.ProgName);
                return;
            }
            // iff is replaced only after the load succeeds. The lists are then refilled from the
            // new archive, so every list index matches a chunk in iff.
            iff = loader;
            listBoxImages.Items.Clear();
            listBoxImages.Items.AddRange(iff.GetList());
            listBoxMeshes.Items.Clear();
            listBoxMeshes.Items.AddRange(iff.GetMeshList());
            labelModelType.Text = Properties.Resources.ModelType + ": " + iff.FileType;
            // Clears the picture and both info labels, because they describe a chunk from the
            // archive that was just replaced.
            pictureBox1.Image = null;
            labelImgInfo.Text = "";
            labelMeshInfo.Text = "";
        }

        /// <summary>
        /// Shows the dialog with the given filter and returns the chosen path, or null when the
        /// user cancels. The using block disposes the dialog, so callers pass a new instance each
        /// time. Every caller treats null as "do nothing".
        /// </summary>
        private string AskFile(FileDialog dialog, string filter)
        {
            using (dialog)
            {
                dialog.Filter = filter;
                return dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileName : null;
            }
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string path = AskFile(new OpenFileDialog(), "IFF|*.iff|*.*|*.*");
            if (path != null)
            {
                OpenFile(path);
            }
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (iff != null)
            {
                iff.Save();
            }
        }

        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The ternary skips the dialog entirely when no archive is loaded, so path stays null
            // and Save is never called on a null iff.
            string path = iff == null ? null : AskFile(new SaveFileDialog(), "IFF|*.iff");
            if (path != null)
            {
                iff.Save(path);
            }
        }

        private void exportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (iff != null)
            {
                iff.ExpRawData();
            }
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show(Properties.Resources.tipText, Properties.Resources.ProgName);
        }

        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            // F5 rebuilds only the mesh list from the current archive. The image list and the
            // current selections are not refreshed.
            if (e.KeyCode == Keys.F5 && iff != null)
            {
                listBoxMeshes.Items.Clear();
                listBoxMeshes.Items.AddRange(iff.GetMeshList());
            }
        }

        private void ShowImage()
        {
            int id = listBoxImages.SelectedIndex;
            if (id < 0)
            {
                return;
            }
            // When the checkbox is off, level 0 is always used, whatever the numeric box holds.
            int level = checkBoxMip.Checked ? (int)numericMip.Value : 0;
            Bitmap bmp = iff.SelectChunk(id, level);
            pictureBox1.Image = bmp;
            // A null bitmap from SelectChunk clears the picture box and shows the unknown-image
            // text instead of chunk details.
            labelImgInfo.Text = bmp == null ? Properties.Resources.UnknowImage : iff.GetImgChunkInfo(id, level);
        }

        private void listBoxImages_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBoxImages.SelectedIndex >= 0)
            {
                // Maximum is set before ShowImage runs. NumericUpDown clamps its Value to the new
                // Maximum, so a level left over from a previous image cannot exceed the newly
                // selected image's highest mip.
                numericMip.Maximum = iff.GetSelectImgMaxMip(listBoxImages.SelectedIndex);
            }
            ShowImage();
        }

        private void checkBoxMip_CheckedChanged(object sender, EventArgs e)
        {
            numericMip.Enabled = checkBoxMip.Checked;
            ShowImage();
        }

        private void numericMip_ValueChanged(object sender, EventArgs e)
        {
            ShowImage();
        }

        private void buttonExportImg_Click(object sender, EventArgs e)
        {
            // The export needs both a selected image and a chosen path. The chosen extension is
            // passed straight to SaveIMG along with the index.
            string path = listBoxImages.SelectedIndex < 0 ? null : AskFile(new SaveFileDialog(), "DDS|*.dds|PNG|*.png|BMP|*.bmp");
            if (path != null)
            {
                iff.SaveIMG(listBoxImages.SelectedIndex, path);
            }
        }

        private void buttonReplaceImg_Click(object sender, EventArgs e)
        {
            int id = listBoxImages.SelectedIndex;
            string path = id < 0 ? null : AskFile(new OpenFileDialog(), "DDS, PNG, BMP|*.dds;*.png;*.bmp|*.*|*.*");
            if (path == null)
            {
                return;
            }
            // CheckIMPImg returning -1 rejects the file before anything changes. Any other value
            // lets ImpImg replace the chunk, and the picture is then redrawn from the archive.
            if (iff.CheckIMPImg(id, path) == -1)
            {
                MessageBox.Show(Properties.Resources.UnknowImage, Properties.Resources.ProgName);
                return;
            }
            iff.ImpImg(id, path);
            ShowImage();
        }

        /// <summary>
        /// Returns the one preview window, creating and showing a new one when none exists or the
        /// previous one was closed. Both mesh display and texture upload go through here, so either
        /// action reopens the window.
        /// </summary>
        private RenderFace Preview()
        {
            if (render == null || render.IsDisposed)
            {
                render = new RenderFace();
                render.Show();
            }
            return render;
        }

        private void ShowMesh()
        {
            float[] verts = iff.SelectMeshView(listBoxMeshes.SelectedIndex);
            // The vertex array is treated as eight floats per vertex, so 80 floats are passed as
            // 10 vertices.
            Preview().UpdateDXMesh(verts, verts.Length / 8);
        }

        private void listBoxMeshes_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBoxMeshes.SelectedIndex >= 0)
            {
                labelMeshInfo.Text = iff.SelectMeshInfo(listBoxMeshes.SelectedIndex);
                ShowMesh();
            }
        }

        private void buttonExportMesh_Click(object sender, EventArgs e)
        {
            string path = listBoxMeshes.SelectedIndex < 0 ? null : AskFile(new SaveFileDialog(), "N2KM|*.n2km");
            if (path != null)
            {
                iff.SaveModle(listBoxMeshes.SelectedIndex, path);
                MessageBox.Show(Properties.Resources.SaveFinish, Properties.Resources.ProgName);
            }
        }

        private void buttonReplaceMesh_Click(object sender, EventArgs e)
        {
            string path = listBoxMeshes.SelectedIndex < 0 ? null : AskFile(new OpenFileDialog(), "N2KM|*.n2km");
            if (path != null)
            {
                // The text returned by ImpModel is shown whatever the outcome, and the mesh is
                // redrawn afterwards in either case.
                MessageBox.Show(iff.ImpModel(listBoxMeshes.SelectedIndex, path), Properties.Resources.ProgName);
                ShowMesh();
            }
        }

        private void buttonSetTexture_Click(object sender, EventArgs e)
        {
            // Uses the bitmap currently shown, so the texture sent is whichever mip level is
            // displayed. Nothing happens when the picture box is empty.
            Bitmap bmp = pictureBox1.Image as Bitmap;
            if (bmp == null)
            {
                return;
            }
            byte[] rgba = new byte[bmp.Width * bmp.Height * 4];
            for (int i = 0; i < rgba.Length / 4; i++)
            {
                // Pixels are walked row by row. For a width of 4, i = 6 is pixel (2, 1) and fills
                // bytes 24 to 27 in R, G, B, A order.
                Color c = bmp.GetPixel(i % bmp.Width, i / bmp.Width);
                rgba[i * 4] = c.R;
                rgba[i * 4 + 1] = c.G;
                rgba[i * 4 + 2] = c.B;
                rgba[i * 4 + 3] = c.A;
            }
            Preview().UpdateDXTex(rgba, bmp.Width, bmp.Height);
        }
    }

    /// <summary>
    /// Methods named WriteB and WriteC write big-endian data. The inherited Write overloads, and
    /// the Write and WriteNHVT helpers built on them, keep BinaryWriter's little-endian order.
    /// </summary>
    internal class BigEndianWriter : BinaryWriter
    {
        public BigEndianWriter(Stream InputStream) : base(InputStream)
        {

        }

        public void Write(VT3 a)
        {
            Write(a.x);
            Write(a.y);
            Write(a.z);
        }

        public void Write(VT2 a)
        {
            Write(a.x);
            Write(a.y);
        }

        /// <summary>
        /// Components are expected to lie within -1 to 1 and are truncated toward zero, so 0.5 is
        /// written as 16383.
        /// </summary>
        public void WriteNHVT(VT3 a)
        {
            // Values outside -1 to 1 overflow Int16 when cast, so callers must keep each component
            // in that range.
            Write((Int16)(a.x * 32767));
            Write((Int16)(a.y * 32767));
            Write((Int16)(a.z * 32767));
        }

        public void WriteNHVT(VT2 a)
        {
            Write((Int16)(a.x * 32767));
            Write((Int16)(a.y * 32767));
        }

        /// <summary>
        /// BinaryWriter.Write(byte[]) writes the bytes as they are, with no length prefix and no
        /// reordering.
        /// </summary>
        public void WriteB(byte[] t)
        {
            Write(t);
        }

        /// <summary>
        /// The bytes are reversed, so 0x0102 is written as 01 02.
        /// </summary>
        public void WriteB(Int16 t)
        {
            // BitConverter uses the host's byte order, so this swap gives big-endian only on a
            // little-endian machine.
            byte[] b = System.BitConverter.GetBytes(t);
            byte ex = b[0];
            b[0] = b[1];
            b[1] = ex;
            Write(b);
        }

        public void WriteC(Int16 t)
        {
            // The literal 2 binds to WriteB(int), so the size prefix takes four bytes, followed by
            // the two-byte value.
            this.WriteB(2);
            this.WriteB(t);
        }

        public void WriteC(int t)
        {
            // Writes eight bytes in all: a four-byte size of 4, then the value, both big-endian.
            this.WriteB(4);
            this.WriteB(t);
        }

        public void WriteC(float t)
        {
            this.WriteB(4);
            this.WriteB(t);
        }
        public void WriteC(UInt16 t)
        {
            // As in WriteC(Int16), the literal goes through WriteB(int), so the prefix is four
            // bytes and the value two.
            this.WriteB(2);
            this.WriteB(t);
        }

        public void WriteC(UInt32 t)
        {
            this.WriteB(4);
            this.WriteB(t);
        }

        public void WriteC(string t)
        {
            // The size also counts the inner four-byte length, so "abc" is written as 7, then 3,
            // then the three bytes.
            this.WriteB(4 + t.Length);
            this.WriteB(t);
        }

        public void WriteB(int t)
        {
            // All four bytes are reversed, so 1 is written as 00 00 00 01 on a little-endian host.
            byte[] b = System.BitConverter.GetBytes(t);
            byte ex = b[0];
            b[0] = b[3];
            b[3] = ex;
            ex = b[1];
            b[1] = b[2];
            b[2] = ex;
            Write(b);
        }

        public void WriteB(UInt16 t)
        {
            byte[] b = System.BitConverter.GetBytes(t);
            byte ex = b[0];
            b[0] = b[1];
            b[1] = ex;
            Write(b);
        }

        public void WriteB(UInt32 t)
        {
            byte[] b = System.BitConverter.GetBytes(t);
            byte ex = b[0];
            b[0] = b[3];
            b[3] = ex;
            ex = b[1];
            b[1] = b[2];
            b[2] = ex;
            Write(b);
        }

        public void WriteB(float t)
        {
            // The IEEE bytes are reversed, so 1.0f is written as 3F 80 00 00.
            byte[] b = System.BitConverter.GetBytes(t);
            byte ex = b[0];
            b[0] = b[3];
            b[3] = ex;
            ex = b[1];
            b[1] = b[2];
            b[2] = ex;
            Write(b);
        }

        public void WriteB(FaceIDX t)
        {
            // Three big-endian UInt16 indices, six bytes per face.
            WriteB(t.x);
            WriteB(t.y);
            WriteB(t.z);
        }

        public void WriteB(FaceIDX[] t)
        {
            // Six bytes per face in array order. An empty array writes nothing.
            for (int i = 0; i < t.Length; i++)
            {
                WriteB(t[i]);
            }
        }

        public void WriteB(VT3[] t)
        {
            // Twelve bytes per point, each component a big-endian float.
            for (int i = 0; i < t.Length; i++)
            {
                WriteB(t[i]);
            }
        }

        /// <summary>
        /// Writes a VT3 and a VT2 per vertex, 20 bytes each. vt must hold at least as many items as
        /// t.
        /// </summary>
        public void WriteB(VT3[] t,VT2[] vt)
        {
            for (int i = 0; i < t.Length; i++)
            {
                WriteB(t[i]);
                WriteB(vt[i]);
            }
        }

        /// <summary>
        /// Writes 24 bytes per vertex. vt must be at least as long as t.
        /// </summary>
        public void WriteB(VT3[] t, VT3[] vt)
        {
            for (int i = 0; i < t.Length; i++)
            {
                WriteB(t[i]);
                WriteB(vt[i]);
            }
        }

        /// <summary>
        /// The same vt follows every element of t.
        /// </summary>
        public void WriteB(VT3[] t, VT3 vt)
        {
            for (int i = 0; i < t.Length; i++)
            {
                WriteB(t[i]);
                WriteB(vt);
            }
        }

        /// <summary>
        /// Four big-endian bytes per element in array order.
        /// </summary>
        public void WriteB(int[] t)
        {
            for (int i = 0; i < t.Length; i++)
            {
                WriteB(t[i]);
            }
        }

        public void WriteB(float[] t)
        {
            for (int i = 0; i < t.Length; i++)
            {
                WriteB(t[i]);
            }
        }

        public void WriteB(VT3 t)
        {
            WriteB(t.x);
            WriteB(t.y);
            WriteB(t.z);
        }

        public void WriteB(VT2 t)
        {
            WriteB(t.x);
            WriteB(t.y);
        }

        public void WriteB(string t)
        {
            // The length is the character count, and each character keeps only its low byte, so
            // characters above 0xFF are altered. ReadPssgStr reads this layout back.
            WriteB(t.Length);
            for (int i = 0; i < t.Length; i++)
                Write((byte)(t.ToCharArray()[i]));
        }
    }

    /// <summary>
    /// Three floats used as a point, normal or scale. The operators work component by component,
    /// and dividing by zero follows float rules, giving infinity or NaN rather than throwing.
    /// </summary>
    public struct VT3
    {
        public float x;
        public float y;
        public float z;

        public VT3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static VT3 operator /(VT3 a, float b)
        {
            return new VT3(a.x / b, a.y / b, a.z / b);
        }

        public static VT3 operator +(VT3 a, VT3 b)
        {
            return new VT3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static VT3 operator *(VT3 a, float b)
        {
            return new VT3(a.x * b, a.y * b, a.z * b);
        }
    }

    /// <summary>
    /// Two-float pair, used for two-component values such as those WriteNHVT(VT2) and ReadNHVT2
    /// pack. Only scaling by a float is defined.
    /// </summary>
    public struct VT2
    {
        public float x;
        public float y;

        public VT2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static VT2 operator *(VT2 a, float b)
        {
            return new VT2(a.x * b, a.y * b);
        }
    }

    /// <summary>
    /// Three unsigned 16-bit vertex indices, so a face can only refer to vertices 0 to 65535.
    /// </summary>
    public struct FaceIDX
    {
        public UInt16 x;
        public UInt16 y;
        public UInt16 z;

        public FaceIDX(ushort x, ushort y, ushort z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    /// <summary>
    /// Methods with a B in the name read big-endian data. The rest, including ReadFaceIDXL,
    /// ReadNHFloat and ReadVT3, use BinaryReader's little-endian order.
    /// </summary>
    internal class BigEndianReader : BinaryReader
    {
        public BigEndianReader(Stream InputStream) : base(InputStream) { }

        public FaceIDX ReadFaceIDX()
        {
            FaceIDX tmp;
            // The fields are read in x, y, z order, two big-endian bytes each, mirroring
            // WriteB(FaceIDX).
            tmp.x = ReadBUInt16();
            tmp.y = ReadBUInt16();
            tmp.z = ReadBUInt16();

            return tmp;
        }

        public FaceIDX ReadFaceIDXL()
        {
            FaceIDX tmp;
            tmp.x = ReadUInt16();
            tmp.y = ReadUInt16();
            tmp.z = ReadUInt16();

            return tmp;
        }

        public FaceIDX[] ReadFaceIDXLs(int count)
        {
            // A count of 0 returns an empty array. A negative count throws when the array is
            // allocated.
            FaceIDX[] tmp = new FaceIDX[count];
            for (int i = 0; i < count; i++)
                tmp[i] = this.ReadFaceIDXL();
            return tmp;
        }

        public FaceIDX[] ReadFaceIDXs(int count)
        {
            FaceIDX[] tmp = new FaceIDX[count];
            for (int i = 0; i < count; i++)
                tmp[i] = ReadFaceIDX();
            return tmp;
        }

        public Int16 ReadBInt16()
        {
            // Reads straight from BaseStream rather than through BinaryReader, so bytes 01 02
            // become 258.
            byte[] cb = new byte[2];
            BaseStream.Read(cb, 0, 2);
            byte EX = cb[0];
            cb[0] = cb[1];
            cb[1] = EX;
            return BitConverter.ToInt16(cb, 0);
        }

        public int ReadBInt32()
        {
            byte[] cb = new byte[4];
            // The bytes are reversed before conversion, so 00 00 01 00 gives 256.
            BaseStream.Read(cb, 0, 4);
            byte EX = cb[0];
            cb[0] = cb[3];
            cb[3] = EX;
            EX = cb[1];
            cb[1] = cb[2];
            cb[2] = EX;
            return BitConverter.ToInt32(cb, 0);
        }

        public UInt16 ReadBUInt16()
        {
            byte[] cb = new byte[2];
            BaseStream.Read(cb, 0, 2);
            byte EX = cb[0];
            cb[0] = cb[1];
            cb[1] = EX;
            return BitConverter.ToUInt16(cb, 0);
        }

        public uint ReadBUInt32()
        {
            byte[] cb = new byte[4];
            BaseStream.Read(cb, 0, 4);
            byte EX = cb[0];
            cb[0] = cb[3];
            cb[3] = EX;
            EX = cb[1];
            cb[1] = cb[2];
            cb[2] = EX;
            return BitConverter.ToUInt32(cb, 0);
        }

        public float ReadBFloat()
        {
            // Bytes 3F 80 00 00 are reversed and decoded as 1.0f.
            byte[] cb = new byte[4];
            BaseStream.Read(cb, 0, 4);
            byte EX = cb[0];
            cb[0] = cb[3];
            cb[3] = EX;
            EX = cb[1];
            cb[1] = cb[2];
            cb[2] = EX;
            return BitConverter.ToSingle(cb, 0);
        }


        public byte[] ReadChunk()
        {
            // Skips the four-byte tag, reads the size, then rewinds to the tag so the result holds
            // the tag, the size and the body. A size of 16 returns 24 bytes. The stream must be
            // seekable.
            this.BaseStream.Seek(4, SeekOrigin.Current);
            int t = ReadBInt32() + 8;
            this.BaseStream.Seek(-8, SeekOrigin.Current);
            return ReadBytes(t);
        }

        public byte[] ReadChunkNoTitle()
        {
            // Same as ReadChunk for a chunk that starts at its size field, so a size of 16 returns
            // 20 bytes.
            int t = ReadBInt32() + 4;
            this.BaseStream.Seek(-4, SeekOrigin.Current);
            return ReadBytes(t);
        }

        public VT3[] ReadBVT3S(int count)
        {
            // Reads 12 bytes per point, big-endian, in order.
            VT3[] tmp = new VT3[count];
            for (int i = 0; i < count; i++)
                tmp[i] = ReadBVT3();
            return tmp;
        }

        public VT2[] ReadBVT2S(int count)
        {
            // Reads 8 bytes per pair, big-endian.
            VT2[] tmp = new VT2[count];
            for (int i = 0; i < count; i++)
                tmp[i] = ReadBVT2();
            return tmp;
        }

        public VT3[] ReadVT3S(int count)
        {
            // Unlike ReadBVT3S, these 12-byte points are little-endian.
            VT3[] tmp = new VT3[count];
            for (int i = 0; i < count; i++)
                tmp[i] = ReadVT3();
            return tmp;
        }

        public float ReadNHFloat()
        {
           
            // This is the inverse of WriteNHVT: 16383 reads back as about 0.49998, and -32768
            // gives slightly below -1.
            float tmp = ReadInt16();
            tmp /= 32767.0f;
            return tmp;
        }

        public float ReadNQFloat()
        {
            // The byte is read unsigned, so 127 maps to 1.0.
            float tmp = ReadByte();
            tmp /= 127.0f;
            return tmp;
        }

        public VT3 ReadNHVT3()
        {
            VT3 tmp;
            tmp.x = ReadNHFloat();
            tmp.y = ReadNHFloat();
            tmp.z = ReadNHFloat();
            return tmp;
        }

        public VT3 ReadNQVT3()
        {
            // Three bytes in all. Because each byte is unsigned, the range is 0 to about 2.008,
            // with 255 giving 255 / 127.
            VT3 tmp;
            tmp.x = ReadNQFloat();
            tmp.y = ReadNQFloat();
            tmp.z = ReadNQFloat();
            return tmp;
        }

        /// <summary>
        /// Four bytes in all, two little-endian Int16 values each scaled by 1 / 32767.
        /// </summary>
        public VT2 ReadNHVT2()
        {
            VT2 tmp;
            tmp.x = ReadNHFloat();
            tmp.y = ReadNHFloat();
            return tmp;
        }

        public VT2 ReadVT2()
        {
            // Two little-endian floats, eight bytes.
            VT2 tmp;
            tmp.x = ReadSingle();
            tmp.y = ReadSingle();
            return tmp;
        }

        public VT3 ReadVT3()
        {
            VT3 tmp;
            tmp.x = ReadSingle();
            tmp.y = ReadSingle();
            tmp.z = ReadSingle();
            return tmp;
        }

        public VT3 ReadBVT3()
        {
            VT3 tmp;
            tmp.x = ReadBFloat();
            tmp.y = ReadBFloat();
            tmp.z = ReadBFloat();
            return tmp;
        }

        public VT2 ReadBVT2()
        {
            VT2 tmp;
            tmp.x = ReadBFloat();
            tmp.y = ReadBFloat();
            return tmp;
        }

        public string ReadPssgStr()
        {
            string t="";
            // A four-byte big-endian length comes first, then that many bytes with no terminator,
            // matching WriteB(string).
            int len0 = ReadBInt32();
            // A negative length makes ReadBytes throw. Near the end of the stream, ReadBytes can
            // return fewer bytes than asked. Encoding.ASCII turns any byte above 0x7F into '?'.
            byte[] b0 = ReadBytes(len0);
            t = Encoding.ASCII.GetString(b0);
            return t;
        }

        public float[] ReadTransForm()
        {
            // Reads sixteen big-endian floats, 64 bytes in all.
            float[] tmp = new float[16];
            for (int i = 0; i < 16; i++)
                tmp[i] = ReadBFloat();
            return tmp;
        }

        public VT3[] ReadBoundingBox()
        {
            // Reads two big-endian points, 24 bytes in all.
            VT3[] tmp=new VT3[2];
            for (int i = 0; i < 2; i++)
                tmp[i] = ReadBVT3();
            return tmp;
        }


        public string ReadLngStr()
        {
            // t starts at 1, so it ends as the text length plus the NUL, and rewinding by t
            // returns to the start. For "ab" then NUL, t is 3, two bytes are read and the NUL is
            // consumed. A missing NUL reads to the end of the stream and throws
            // EndOfStreamException.
            int t=1;
            // If the first byte is NUL, t stays 1, nothing is read into b, the NUL is consumed and
            // the result is the empty string.
            while (this.ReadByte() != 0x00)
                t++;
            this.BaseStream.Position -= t;
            byte[] b = ReadBytes(t-1);

            ReadByte();
            // The bytes are decoded as UTF-8, unlike ReadPssgStr, which uses ASCII, so multi-byte
            // characters survive here.
            string tmp = Encoding.UTF8.GetString(b);

            return tmp;
        }
    }
}
