/*
 * Loads one mesh's record and vertex and index buffers from two byte arrays, exports them for
 * viewing or to files, and imports edited positions, UVs and triangles. The constructor keeps the
 * absolute record, vertex and index offsets, which UpdataFinf and UpdataFdata later reuse to write
 * the bounds and buffers back in the same places. ImpN2KM only replaces the in-memory arrays and
 * recomputes the bounds; the byte arrays change when the two Updata methods are then called.
 */
using System;
using System.Globalization;
using System.IO;

namespace NBA2K12TEXTUREEDITOR
{
    /// <summary>
    /// One mesh of a model chunk: its 0xE0-byte record in the info section (vertex count,
    /// triangle count, UV set count, vertex and index buffer offsets from adr2, bounds) and its
    /// buffers in the data section. A vertex is a position, a normal and one UV per set; a
    /// triangle is three vertex indices.
    /// </summary>
    internal class ModelCHUNK
    {
        private int index;
        /// <summary>
        /// Absolute offset of the record in finf, kept so UpdataFinf can write the bounds back in
        /// place.
        /// </summary>
        private int recadr;
        /// <summary>
        /// Absolute offsets in fdata, with adr02 already added.
        /// </summary>
        private int vadr;
        private int fadr;
        private int vnum;
        private int fnum;
        private int uvnum;
        private VT3[] pos;
        private VT3[] nor;
        private VT2[][] uv;
        private FaceIDX[] face;
        public VT3 maxv;
        public VT3 minv;

        public int UvNum { get { return uvnum; } }

        public string Info
        {
            get { return string.Format("顶点:{0} 三角形:{1} UV:{2}", vnum, fnum, uvnum); }
        }

        public ModelCHUNK(byte[] finf, int adr01, byte[] fdata, int adr02, int rec, int index, bool test)
        {
            this.index = index;
            recadr = adr01 + rec;
            BigEndianReader br = new BigEndianReader(new MemoryStream(finf));
            br.BaseStream.Position = recadr;
            vnum = br.ReadInt32();
            fnum = br.ReadInt32();
            uvnum = br.ReadInt32();
            // Buffer offsets in the record are relative to adr02, while rec is relative to adr01.
            vadr = adr02 + br.ReadInt32();
            fadr = adr02 + br.ReadInt32();
            minv = br.ReadVT3();
            maxv = br.ReadVT3();
            br.Close();
            br = new BigEndianReader(new MemoryStream(fdata));
            br.BaseStream.Position = vadr;
            pos = new VT3[vnum];
            nor = new VT3[vnum];
            uv = new VT2[uvnum][];
            for (int k = 0; k < uvnum; k++)
            {
                uv[k] = new VT2[vnum];
            }
            for (int i = 0; i < vnum; i++)
            {
                pos[i] = br.ReadVT3();
                // Vertices are interleaved: position, normal, then one UV per set, the layout
                // UpdataFdata walks again.
                nor[i] = br.ReadNHVT3();
                for (int k = 0; k < uvnum; k++)
                {
                    uv[k][i] = br.ReadNHVT2();
                }
            }
            br.BaseStream.Position = fadr;
            face = br.ReadFaceIDXLs(fnum);
            br.Close();
        }

        /// <summary>
        /// 8 floats a triangle corner: position, normal, UV of set 0.
        /// </summary>
        public float[] getViewData()
        {
            // Triangles become separate corners with no shared vertices, 3 × 8 = 24 floats a
            // triangle; needs at least one UV set, since uv[0] is read.
            float[] re = new float[fnum * 3 * 8];
            int n = 0;
            foreach (FaceIDX f in face)
            {
                foreach (int v in new int[] { f.x, f.y, f.z })
                {
                    re[n++] = pos[v].x;
                    re[n++] = pos[v].y;
                    re[n++] = pos[v].z;
                    re[n++] = nor[v].x;
                    re[n++] = nor[v].y;
                    re[n++] = nor[v].z;
                    re[n++] = uv[0][v].x;
                    re[n++] = uv[0][v].y;
                }
            }
            return re;
        }

        public void ExpToObj(string objf)
        {
            StreamWriter sw = new StreamWriter(objf);
            for (int i = 0; i < vnum; i++)
            {
                // Invariant culture writes a decimal point whatever the system locale.
                sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", pos[i].x, pos[i].y, pos[i].z));
                sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "vn {0} {1} {2}", nor[i].x, nor[i].y, nor[i].z));
                sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "vt {0} {1}", uv[0][i].x, uv[0][i].y));
            }
            foreach (FaceIDX f in face)
            {
                // OBJ indices start at 1, and v, vn and vt are written in step, so one index names
                // all three for a corner.
                sw.WriteLine("f {0}/{0}/{0} {1}/{1}/{1} {2}/{2}/{2}", f.x + 1, f.y + 1, f.z + 1);
            }
            sw.Close();
        }

        /// <summary>
        /// One block a UV set: mesh index, UV set, vertex count, triangle count, then the
        /// positions with that set's UVs and the triangles, all big-endian.
        /// </summary>
        public byte[] ExpN2KM()
        {
            MemoryStream ms = new MemoryStream();
            BigEndianWriter bw = new BigEndianWriter(ms);
            for (int k = 0; k < uvnum; k++)
            {
                bw.WriteB(index);
                bw.WriteB(k);
                bw.WriteB(vnum);
                bw.WriteB(fnum);
                // Each block repeats the positions and triangles; only the UVs differ between
                // sets.
                bw.WriteB(pos, uv[k]);
                bw.WriteB(face);
            }
            bw.Flush();
            return ms.ToArray();
        }

        /// <summary>
        /// Takes the blocks with this mesh's index; the header's third int is the size of one
        /// vertex, used to step over the other meshes' blocks. Nothing changes when a block's
        /// counts differ from the mesh's.
        /// </summary>
        public void ImpN2KM(string n2km)
        {
            BigEndianReader br = new BigEndianReader(File.OpenRead(n2km));
            try
            {
                // The first header int is skipped; vsize is the byte size of one vertex in the
                // blocks.
                br.ReadInt32();
                int blocks = br.ReadInt32();
                int vsize = br.ReadInt32();
                VT3[] npos = null;
                // A shallow copy of the outer array: replacing nuv[set] leaves uv untouched until
                // the commit below, and sets without a block keep their current UVs.
                VT2[][] nuv = (VT2[][])uv.Clone();
                FaceIDX[] nface = null;
                for (int b = 0; b < blocks; b++)
                {
                    int mesh = br.ReadBInt32();
                    int set = br.ReadBInt32();
                    int vn = br.ReadBInt32();
                    int fn = br.ReadBInt32();
                    if (mesh != index)
                    {
                        // Other meshes' blocks are stepped over by size: vn vertices of vsize
                        // bytes and fn triangles of 6 bytes.
                        br.BaseStream.Position += vn * vsize + fn * 6;
                        continue;
                    }
                    if (vn != vnum || fn != fnum)
                    {
                        // Thrown before any field is assigned, so the mesh keeps its old data;
                        // finally still closes the file.
                        throw new Exception(string.Format("网格{0}的顶点数或三角形数不符: {1}/{2}, 应为 {3}/{4}", index, vn, fn, vnum, fnum));
                    }
                    npos = new VT3[vn];
                    nuv[set] = new VT2[vn];
                    for (int i = 0; i < vn; i++)
                    {
                        npos[i] = br.ReadBVT3();
                        nuv[set][i] = br.ReadBVT2();
                    }
                    // With several blocks for this mesh, positions and triangles come from the
                    // last one read, while each UV set keeps its own block's values; a set beyond
                    // uvnum throws.
                    nface = br.ReadFaceIDXs(fn);
                }
                if (npos == null)
                {
                    return;
                }
                pos = npos;
                uv = nuv;
                face = nface;
                // Bounds are recomputed from the new positions; with no vertices they keep their
                // old values.
                if (pos.Length > 0)
                {
                    minv = maxv = pos[0];
                }
                foreach (VT3 p in pos)
                {
                    minv = new VT3(Math.Min(minv.x, p.x), Math.Min(minv.y, p.y), Math.Min(minv.z, p.z));
                    maxv = new VT3(Math.Max(maxv.x, p.x), Math.Max(maxv.y, p.y), Math.Max(maxv.z, p.z));
                }
            }
            finally
            {
                br.Close();
            }
        }

        /// <summary>
        /// Writes into the given array, which is also returned; the bounds sit 0x14 bytes into the
        /// record, after the five ints the constructor reads first.
        /// </summary>
        public byte[] UpdataFinf(byte[] finf)
        {
            BigEndianWriter bw = new BigEndianWriter(new MemoryStream(finf));
            bw.BaseStream.Position = recadr + 0x14;
            bw.Write(minv);
            bw.Write(maxv);
            bw.Close();
            return finf;
        }

        /// <summary>
        /// Writes positions, UVs and triangles back; the normals stay.
        /// </summary>
        public byte[] UpdataFdata(byte[] fdata)
        {
            BigEndianWriter bw = new BigEndianWriter(new MemoryStream(fdata));
            bw.BaseStream.Position = vadr;
            for (int i = 0; i < vnum; i++)
            {
                bw.Write(pos[i]);
                // Steps over the 6 bytes of the normal, which stay as they were.
                bw.BaseStream.Position += 6;
                for (int k = 0; k < uvnum; k++)
                {
                    bw.WriteNHVT(uv[k][i]);
                }
            }
            // ImpN2KM accepts only the original counts, so the rewritten buffers keep their sizes
            // and offsets.
            bw.BaseStream.Position = fadr;
            foreach (FaceIDX f in face)
            {
                bw.Write(f.x);
                bw.Write(f.y);
                bw.Write(f.z);
            }
            bw.Close();
            return fdata;
        }
    }
}
