/*
 * Holds the mesh chunks of one model and passes each operation to them in index order. The
 * constructor reads a big-endian mesh count and record base from finf, then builds one ModelCHUNK
 * per fixed-size record, giving each the same buffers and addresses. Later calls merge the chunks'
 * results into joined info text, normalised view vertices, numbered OBJ files, one N2KM file, and
 * finf and fdata buffers that each chunk rewrites in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace NBA2K12TEXTUREEDITOR
{
    class MeshContiner
    {
        ModelCHUNK[] meshs;
        int cid;
        public int CID { get { return cid; } }
        public MeshContiner(byte[] finf, int adr01, byte[] fdata, int adr02,
            int ccid, bool test)//如果finf没地址需要adr01，如果NGO文件 fdata也没有
        {
            cid=ccid;
            BigEndianReader brf = new BigEndianReader(new MemoryStream(finf));
            brf.BaseStream.Position = adr01 + 0x44;
            int count = brf.ReadInt32();
            int menStart = brf.ReadInt32()+0x48-0x01;
            brf.Close();
            meshs = new ModelCHUNK[count];
            for (int i = 0; i < count; i++)
            {
                // Records lie 0xe0 bytes apart, so mesh 2 starts at menStart + 0x1c0.
                meshs[i] = new ModelCHUNK(finf, adr01, fdata, adr02, menStart + 0xe0 * i, i,test);
            }
        }

        public string GetMeshInfo()
        {
            string re = "";
            for (int i = 0; i < meshs.Length; i++)
            {
                // Each entry gets a trailing space, so the text ends with one.
                re += meshs[i].Info + " ";
            }
            return re;
        }

        public float[] getViewData()
        {
            List<float> re = new List<float>();
            int i;
            for (i = 0; i < meshs.Length; i++)
            {
                re.AddRange(meshs[i].getViewData());
            }
            // The shared bounding box is built from each chunk's own minv and maxv.
            VT3 max = new VT3(-777, -777, -777);
            VT3 min = new VT3(+777, +777, +777);
            for (i = 0; i < meshs.Length; i++)
            {
                if (meshs[i].maxv.x > max.x) max.x = meshs[i].maxv.x;
                if (meshs[i].maxv.y > max.y) max.y = meshs[i].maxv.y;
                if (meshs[i].maxv.z > max.z) max.z = meshs[i].maxv.z;
                if (meshs[i].minv.x < min.x) min.x = meshs[i].minv.x;
                if (meshs[i].minv.y < min.y) min.y = meshs[i].minv.y;
                if (meshs[i].minv.z < min.z) min.z = meshs[i].minv.z;
            }
            const float scale = 5;
            VT3 mid;
            mid.x = max.x + min.x;
            mid.y = max.y + min.y;
            mid.z = max.z + min.z;
            mid /= 2;
            // Scaling maps max.x to 5 units, and folding mid into -tscale makes the loop below
            // centre the model. With x bounds -2..10, the centre is 4 and tscale is 0.5, so x = 10
            // becomes -3 because x is mirrored while y and z keep their sign.
            float tscale = scale / max.x;
            mid *= -tscale;
            const int size = 8;
            float[] rle = re.ToArray();
            // Each vertex is 8 floats, and only the first four change: the fourth is just negated.
            for (i = 0; i < re.Count / size; i++)
            {
                rle[i * size + 0] = rle[i * size + 0] * (-tscale) - mid.x;
                rle[i * size + 1] = rle[i * size + 1] *  tscale + mid.y;
                rle[i * size + 2] = rle[i * size + 2] *  tscale + mid.z;
                rle[i * size + 3] =-rle[i * size + 3];
            }
            return rle;
        }

        public void ExpToObj(string objf)
        {
            for (int i = 0; i < meshs.Length; i++)
            {
                meshs[i].ExpToObj(objf + "." + i.ToString("D2") + ".obj");
            }
        }

        public void ExpN2KM(string kmf)
        {
            int meshNum = 0;
            using (BinaryWriter bw = new BinaryWriter(File.Create(kmf)))
            {
                bw.Write(0x4D4B32);//n2km
                bw.Write(0);//meshNum
                bw.Write(20);//用来填充的时候找位置
                for (int i = 0; i < meshs.Length; i++)
                {
                    // The header count sums UvNum across chunks instead of counting chunks, and it
                    // is written back at byte 4 once all chunk bytes are out.
                    meshNum += meshs[i].UvNum;
                    bw.Write(meshs[i].ExpN2KM());
                }
                bw.BaseStream.Position = 4;
                bw.Write(meshNum);//回填头的meshNum
                bw.Flush();
                bw.Close();
            }
        }

        public string ImpN2KM(string n2km)
        {
            for (int i = 0; i < meshs.Length; i++)
            {
                try
                {
                    meshs[i].ImpN2KM(n2km);
                }
                catch (Exception e)
                {
                    // The first failing chunk stops the import, and chunks before it keep their
                    // imported data.
                    return e.Message;
                }
            }
            return "导入成功";
        }

        public byte[] UpdataFinf(byte[] finf)
        {
            for (int i = 0; i < meshs.Length; i++)
            {
                // Each chunk may return a different array, so the result is passed on to the next
                // one.
                finf = meshs[i].UpdataFinf(finf);
            }
            return finf;
        }

        public byte[] UpdataFdata(byte[] fdata)
        {
            for (int i = 0; i < meshs.Length; i++)
            {
                fdata = meshs[i].UpdataFdata(fdata);
            }
            return fdata;
        }

    }
}
