/*
 * Loads a container file into memory, splits it into two main blocks (each stored raw or
 * zlib-compressed) plus any further blocks kept as stored, and finds textures and meshes inside
 * them so they can be viewed, exported, replaced and written back. LoadIFFFile parses the header
 * and chunk table into chks and unpacks finfo and fdata. It then runs FindFImgadr to fill imagchnk
 * with per-texture offsets and mip addresses, and FindMeshs to build meshs. ImpImg and ImpModel
 * change finfo.data or fdata.data in memory. Save rebuilds the file from datbuf, recompressing
 * blocks and patching header offsets. The image and mesh methods index imagchnk or meshs, so
 * LoadIFFFile must succeed before they are called.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace NBA2K12TEXTUREEDITOR
{
    /// <summary>
    /// All parsing state lives in the private fields at the end of the class. Each LoadIFFFile call
    /// that reaches the accepted header rebuilds chks, othchunk, imagchnk and meshs.
    /// </summary>
    internal class IFFLOADER : COMMONIFF
    {
        /// <summary>
        /// Two-digit uppercase hex of the filetype header value, so 69 shows as "45" and 101 as
        /// "65". Those two values switch several layout rules in LoadIFFFile and FindFImgadr.
        /// </summary>
        public string FileType
        {
            get
            {
                return this.filetype.ToString("X2");
            }
        }

        /// <summary>
        /// Dumps the unpacked finfo and fdata blocks next to the loaded file by appending .000 and
        /// .100 to its full path. fdata.data is an empty array when the file has only one block,
        /// which gives an empty .100 file.
        /// </summary>
        public void ExpRawData()
        {
            File.WriteAllBytes(this.fname + ".000", this.finfo.data);
            File.WriteAllBytes(this.fname + ".100", this.fdata.data);
        }

        /// <summary>
        /// Counts how many times w can be halved before it reaches 1, plus one, and returns the
        /// larger of that count and odmax. For w = 256 the loop runs eight times, giving 9; w of 1
        /// or 0 gives 1.
        /// </summary>
        private int GetMaxMipLevel(int w, int odmax)
        {
            int levels = 1;
            while (w / 2 != 0)
            {
                levels++;
                w /= 2;
            }
            if (levels > odmax)
            {
                odmax = levels;
            }
            return odmax;
        }

        /// <summary>
        /// Chains the one-side version over width and then height, so the result is the level count
        /// of the longer side, and never less than odmax; 512x128 gives 10.
        /// </summary>
        private int GetMaxMipLevel(int w, int h, int odmax)
        {
            return this.GetMaxMipLevel(h, this.GetMaxMipLevel(w, odmax));
        }

        /// <summary>
        /// Recursively sums the byte sizes of the mip levels below a w x h image. It stops after
        /// mipcount levels, at a 1x1 level, or when miptype is 3 and a side equals 8. Each step
        /// halves both sides, clamping them to 1, and charges a per-type size with a floor: type 1
        /// at half a byte per pixel (at least 8), types 5 and -23 at one byte (at least 16), -43 at
        /// four bytes and -13 at two bytes. Any other type adds nothing.
        /// </summary>
        private int mipslen(int type, int w, int h, int miptype, int mipcount)
        {
            if (miptype == 0 || mipcount == 0)
            {
                return 0;
            }
            // The count is decremented before the level is charged, so mipcount = 2 charges two
            // levels: for a 64x64 type 5 image that is 1024 + 256.
            mipcount--;
            int size = 0;
            // This check runs before halving. With miptype 3, an image with a side of exactly 8
            // adds no levels, and the recursion ends as soon as a halved side reaches 8.
            if (miptype == 3 && (w == 8 || h == 8))
            {
                return 0;
            }
            if (type == 1)
            {
                if (w == 1 && h == 1)
                {
                    return 0;
                }
                w /= 2;
                h /= 2;
                if (w == 0)
                {
                    w = 1;
                }
                if (h == 0)
                {
                    h = 1;
                }
                // Half a byte per pixel with an 8-byte minimum: 16x16 costs 128, while 4x4 (8) and
                // 2x2 (2) are both charged 8.
                size = w * h / 2;
                if (size < 8)
                {
                    size = 8;
                }
                return size + this.mipslen(type, w, h, miptype, mipcount);
            }
            else if (type == 5 || type == -23)
            {
                if (w == 1 && h == 1)
                {
                    return 0;
                }
                w /= 2;
                h /= 2;
                if (w == 0)
                {
                    w = 1;
                }
                if (h == 0)
                {
                    h = 1;
                }
                size = w * h;
                if (size < 16)
                {
                    size = 16;
                }
                return size + this.mipslen(type, w, h, miptype, mipcount);
            }
            else if (type == -43)
            {
                if (w == 1 && h == 1)
                {
                    return 0;
                }
                w /= 2;
                h /= 2;
                if (w == 0)
                {
                    w = 1;
                }
                if (h == 0)
                {
                    h = 1;
                }
                size = w * h * 4;
                if (size < 4)
                {
                    size = 4;
                }
                return size + this.mipslen(type, w, h, miptype, mipcount);
            }
            else
            {
                if (type != -13)
                {
                    return 0;
                }
                if (w == 1 && h == 1)
                {
                    return 0;
                }
                w /= 2;
                h /= 2;
                if (w == 0)
                {
                    w = 1;
                }
                if (h == 0)
                {
                    h = 1;
                }
                size = w * h * 2;
                if (size < 2)
                {
                    size = 2;
                }
                return size + this.mipslen(type, w, h, miptype, mipcount);
            }
        }

        /// <summary>
        /// Same recursion as the overload above but without a level limit. It walks every halving
        /// down to 1x1, except that with miptype 3 it stops when a side reaches 8, for every type
        /// except -43. Apart from that, miptype is only tested against 0. FindFImgadr passes the
        /// mip field of a texture header here. Example, 64x64 type 1 with miptype 3: 32x32 adds
        /// 512, 16x16 adds 128 and 8x8 adds 32, then the 8x8 call returns 0, for a total of 672.
        /// </summary>
        private int mipslen(int type, int w, int h, int miptype)
        {
            if (miptype == 0)
            {
                return 0;
            }
            int size = 0;
            // Unlike the mipcount overload, -43 textures are exempt from the stop at 8 here and
            // always recurse to 1x1.
            if (miptype == 3 && type != -43 && (w == 8 || h == 8))
            {
                return 0;
            }
            if (type == 1)
            {
                if (w == 1 && h == 1)
                {
                    return 0;
                }
                w /= 2;
                h /= 2;
                if (w == 0)
                {
                    w = 1;
                }
                if (h == 0)
                {
                    h = 1;
                }
                size = w * h / 2;
                if (size < 8)
                {
                    size = 8;
                }
                return size + this.mipslen(type, w, h, miptype);
            }
            else if (type == 5 || type == -23)
            {
                if (w == 1 && h == 1)
                {
                    return 0;
                }
                w /= 2;
                h /= 2;
                if (w == 0)
                {
                    w = 1;
                }
                if (h == 0)
                {
                    h = 1;
                }
                // One byte per pixel with a 16-byte floor, so every level from 4x4 down is charged
                // 16.
                size = w * h;
                if (size < 16)
                {
                    size = 16;
                }
                return size + this.mipslen(type, w, h, miptype);
            }
            else if (type == -43)
            {
                if (w == 1 && h == 1)
                {
                    return 0;
                }
                w /= 2;
                h /= 2;
                if (w == 0)
                {
                    w = 1;
                }
                if (h == 0)
                {
                    h = 1;
                }
                // Four bytes per pixel; the 4-byte floor only matters at 1x1.
                size = w * h * 4;
                if (size < 4)
                {
                    size = 4;
                }
                return size + this.mipslen(type, w, h, miptype);
            }
            else
            {
                if (type != -13)
                {
                    return 0;
                }
                if (w == 1 && h == 1)
                {
                    return 0;
                }
                w /= 2;
                h /= 2;
                if (w == 0)
                {
                    w = 1;
                }
                if (h == 0)
                {
                    h = 1;
                }
                // Two bytes per pixel; a 1x1 level is charged exactly the 2-byte floor.
                size = w * h * 2;
                if (size < 2)
                {
                    size = 2;
                }
                return size + this.mipslen(type, w, h, miptype);
            }
        }

        /// <summary>
        /// Unconditional form: sums every level from the first halving down to 1x1, using the same
        /// per-type sizes and floors. For a 16x8 type -13 image: 8x4 adds 64, 4x2 adds 16, 2x1 adds
        /// 4, and 1x1 (clamped from 1x0) adds 2, for a total of 86.
        /// </summary>
        private int mipslen(int type, int w, int h)
        {
            int size = 0;
            if (type == 1)
            {
                if (w == 1 && h == 1)
                {
                    return 0;
                }
                w /= 2;
                h /= 2;
                if (w == 0)
                {
                    w = 1;
                }
                if (h == 0)
                {
                    h = 1;
                }
                size = w * h / 2;
                if (size < 8)
                {
                    size = 8;
                }
                return size + this.mipslen(type, w, h);
            }
            else if (type == 5 || type == -23)
            {
                if (w == 1 && h == 1)
                {
                    return 0;
                }
                w /= 2;
                h /= 2;
                if (w == 0)
                {
                    w = 1;
                }
                if (h == 0)
                {
                    h = 1;
                }
                size = w * h;
                if (size < 16)
                {
                    size = 16;
                }
                return size + this.mipslen(type, w, h);
            }
            else if (type == -43)
            {
                if (w == 1 && h == 1)
                {
                    return 0;
                }
                w /= 2;
                h /= 2;
                if (w == 0)
                {
                    w = 1;
                }
                if (h == 0)
                {
                    h = 1;
                }
                size = w * h * 4;
                if (size < 4)
                {
                    size = 4;
                }
                return size + this.mipslen(type, w, h);
            }
            else
            {
                if (type != -13)
                {
                    return 0;
                }
                if (w == 1 && h == 1)
                {
                    return 0;
                }
                w /= 2;
                h /= 2;
                if (w == 0)
                {
                    w = 1;
                }
                if (h == 0)
                {
                    h = 1;
                }
                size = w * h * 2;
                if (size < 2)
                {
                    size = 2;
                }
                return size + this.mipslen(type, w, h);
            }
        }

        /// <summary>
        /// Builds imagchnk from the chunk table and the unpacked finfo.data, so chks, chnum,
        /// filetype and finfo must already be loaded. Chunks of type 0x5C369069 give one image
        /// each. Chunks of type 0xE26C9B5D with more than one address give as many images as the
        /// count stored in their record. Each image's header is then read for format, size and mip
        /// field. Finally the method works out where the base pixels and every mip level sit inside
        /// finfo.data or fdata.data.
        /// </summary>
        private void FindFImgadr()
        {
            BigEndianReader bigEndianReader = new BigEndianReader(new MemoryStream(this.finfo.data));
            // Works on a copy sorted by adr2, so chks keeps table order, which sid and cid rely
            // on. Entries with adr2 = -1 sort ahead of the rest.
            List<ChunkINFO> sl = new List<ChunkINFO>(this.chks);
            sl.Sort(this.SortChunkByAdr2);
            int firstIndex = -1;
            int imgCount = 0;
            // Counting pass: each 0x5C369069 chunk with adrnum of 1 or more counts one image,
            // while those with adrnum 0 or less are skipped. imgbadr takes the adr2 of the lowest
            // such chunk with more than one address. Each 0xE26C9B5D chunk with more than one
            // address adds the int stored 32 bytes into its finfo record.
            for (int i = 0; i < this.chnum; i++)
            {
                if (sl[i].type == 0x5C369069U)
                {
                    if (sl[i].adrnum > 1)
                    {
                        if (firstIndex == -1)
                        {
                            this.imgbadr = sl[i].adr2;
                            firstIndex = i;
                        }
                        imgCount++;
                    }
                    else if (sl[i].adrnum == 1)
                    {
                        imgCount++;
                    }
                }
                else if (sl[i].type == 0xE26C9B5DU && sl[i].adrnum > 1)
                {
                    bigEndianReader.BaseStream.Position = sl[i].adr1 + 32;
                    imgCount += bigEndianReader.ReadInt32();
                }
            }
            // The fill order fixes the image ids: multi-address 0x5C369069 chunks first (mixtex
            // 1), then single-address ones (mixtex 0), then embedded images, each group in adr2
            // order.
            this.imagchnk = new IMGChunkInfo[imgCount];
            int index = 0;
            for (int j = 0; j < this.chnum; j++)
            {
                if (sl[j].type == 0x5C369069U && sl[j].adrnum > 1)
                {
                    this.imagchnk[index].cid = sl[j].sid;
                    this.imagchnk[index].infoadr = this.chks[this.imagchnk[index].cid].adr1;
                    this.imagchnk[index].mixtex = 1;
                    index++;
                }
            }
            for (int k = 0; k < this.chnum; k++)
            {
                if (sl[k].type == 0x5C369069U && sl[k].adrnum == 1)
                {
                    this.imagchnk[index].cid = sl[k].sid;
                    this.imagchnk[index].infoadr = this.chks[this.imagchnk[index].cid].adr1;
                    this.imagchnk[index].mixtex = 0;
                    index++;
                }
            }
            for (int l = 0; l < this.chnum; l++)
            {
                if (sl[l].type == 0xE26C9B5DU && sl[l].adrnum > 1)
                {
                    bigEndianReader.BaseStream.Position = sl[l].adr1 + 32;
                    int texCount = bigEndianReader.ReadInt32();
                    // After the count at adr1+32, the next int minus 5 is skipped. Because the
                    // reader is then at adr1+40, texBase = adr1 + 35 + that int, for example adr1
                    // + 48 when the int holds 13. The image records follow 240 bytes apart.
                    int skip = bigEndianReader.ReadInt32() - 5;
                    bigEndianReader.BaseStream.Position += skip;
                    int texBase = (int)bigEndianReader.BaseStream.Position;
                    for (int m = 0; m < texCount; m++)
                    {
                        this.imagchnk[index].cid = sl[l].sid;
                        this.imagchnk[index].infoadr = texBase + 240 * m;
                        this.imagchnk[index].mixtex = 1;
                        index++;
                    }
                }
            }
            // Reset here because the sum below only adds to it.
            this.allmiplen = 0;
            for (int l = 0; l < imgCount; l++)
            {
                // Header decode relative to infoadr: the byte at +11 minus 48 is the type. If that
                // byte is 0, the byte at +8 minus 64 is used instead. Both branches leave the
                // reader at +12.
                bigEndianReader.BaseStream.Position = this.imagchnk[l].infoadr + 11;
                this.imagchnk[l].type = bigEndianReader.ReadByte();
                if (this.imagchnk[l].type == 0)
                {
                    bigEndianReader.BaseStream.Position -= 4;
                    this.imagchnk[l].type = bigEndianReader.ReadByte() - 64;
                    bigEndianReader.BaseStream.Position += 3;
                }
                else
                {
                    this.imagchnk[l].type -= 48;
                }
                // Moves to +103, whose low four bits are the mip field. The 16-bit width follows
                // at +104 and the height at +106.
                bigEndianReader.BaseStream.Position += 91;
                this.imagchnk[l].mips = bigEndianReader.ReadByte() & 15;
                this.imagchnk[l].w = bigEndianReader.ReadUInt16();
                this.imagchnk[l].h = bigEndianReader.ReadUInt16();
                // maxmips is the level count of the longer side minus 7, plus 3 for filetype 69 or
                // 101, and never below 0. A 256x256 texture gets 9 - 7 = 2 normally and 5 in those
                // types. A texture of 64 pixels or less on both sides normally gets 0.
                this.imagchnk[l].maxmips = this.GetMaxMipLevel(this.imagchnk[l].w, this.imagchnk[l].h, 0) - 7;
                if (this.filetype == 69 || this.filetype == 101)
                {
                    this.imagchnk[l].maxmips += 3;
                }
                if (this.imagchnk[l].maxmips < 0)
                {
                    this.imagchnk[l].maxmips = 0;
                }
                this.imagchnk[l].mipsadr = new int[this.imagchnk[l].maxmips];
                // Moves to +116, whose value minus 1 is the data offset. Single-address textures
                // (mixtex 0) add 116 more and are later placed at adr1 + bpadr inside finfo.data.
                bigEndianReader.BaseStream.Position += 8;
                this.imagchnk[l].bpadr = bigEndianReader.ReadInt32() - 1;
                if (this.imagchnk[l].mixtex == 0)
                {
                    this.imagchnk[l].bpadr += 116;
                }
                // miplen stays 0 when the mip field is 0, so such textures add nothing to
                // allmiplen.
                this.imagchnk[l].len = IMGDECODE.GetDDSDataLength(this.imagchnk[l].w, this.imagchnk[l].h, this.imagchnk[l].type);
                this.imagchnk[l].miplen = 0;
                if (this.imagchnk[l].mips != 0)
                {
                    this.imagchnk[l].miplen = this.mipslen(this.imagchnk[l].type, this.imagchnk[l].w, this.imagchnk[l].h, this.imagchnk[l].mips);
                }
                // allmiplen sums the mip bytes of multi-address 0x5C369069 images. For file types
                // other than 69 and 101 it also adds the full base size of those images that are
                // at most 32x32 with mip field 3. The sum is the offset of the first packed base
                // image past imgbadr.
                if (this.chks[this.imagchnk[l].cid].type == 0x5C369069U && this.imagchnk[l].mixtex != 0)
                {
                    if (this.filetype != 69 && this.filetype != 101 && this.imagchnk[l].w <= 32 && this.imagchnk[l].h <= 32 && this.imagchnk[l].mips == 3)
                    {
                        this.allmiplen += this.imagchnk[l].len;
                    }
                    this.allmiplen += this.imagchnk[l].miplen;
                }
            }
            bigEndianReader.Close();
            // In file types 69 and 101 each image stands alone: base data at adr1 + bpadr for
            // single-address 0x5C369069 chunks, otherwise at adr2 + bpadr. Each mip level follows
            // the previous one directly and is a quarter of its size. For len 65536 the first mip
            // starts at radr + 65536 and the second at radr + 81920.
            if (this.filetype == 69 || this.filetype == 101)
            {
                for (int m = 0; m < imgCount; m++)
                {
                    if (this.imagchnk[m].mixtex == 0 && this.chks[this.imagchnk[m].cid].type == 0x5C369069U)
                    {
                        this.imagchnk[m].radr = this.chks[this.imagchnk[m].cid].adr1 + this.imagchnk[m].bpadr;
                    }
                    else
                    {
                        this.imagchnk[m].radr = this.chks[this.imagchnk[m].cid].adr2 + this.imagchnk[m].bpadr;
                    }
                    int mip = 0;
                    int adr = this.imagchnk[m].radr;
                    int size = this.imagchnk[m].len;
                    while (mip < this.imagchnk[m].maxmips)
                    {
                        this.imagchnk[m].mipsadr[mip] = adr + size;
                        adr = this.imagchnk[m].mipsadr[mip];
                        size /= 4;
                        mip++;
                    }
                }
                return;
            }
            if (imgCount > 0)
            {
                // Other file types pack base images back to back, starting at imgbadr + allmiplen.
                this.imagchnk[0].radr = this.allmiplen + this.imgbadr;
                int maxLevel = 0;
                for (int n = 1; n < imgCount; n++)
                {
                    // Each following 0x5C369069 image starts where the previous one ended. Small
                    // ones (at most 32x32 with mip field 3) are instead pointed at image 0's
                    // start, and the next image then follows from there. maxLevel takes the
                    // largest maxmips from the second image onward.
                    if (this.chks[this.imagchnk[n].cid].type == 0x5C369069U)
                    {
                        this.imagchnk[n].radr = this.imagchnk[n - 1].radr + this.imagchnk[n - 1].len;
                        if (this.imagchnk[n].maxmips > maxLevel)
                        {
                            maxLevel = this.imagchnk[n].maxmips;
                        }
                        if (this.imagchnk[n].w <= 32 && this.imagchnk[n].h <= 32 && this.imagchnk[n].mips == 3)
                        {
                            this.imagchnk[n].radr = this.imagchnk[0].radr;
                        }
                    }
                    else
                    {
                        this.imagchnk[n].radr = this.chks[this.imagchnk[n].cid].adr2 + this.imagchnk[n].bpadr;
                    }
                }
                // Mip levels are stacked downward in front of the base block. Level k gives each
                // placed image, in index order, a slice of len / 4^(k+1) bytes, and the whole
                // level sits just below the level before it. Example: two 4096-byte images with
                // maxmips 2 and a base at 0x10000 put level 0 at 0xF800 and 0xFC00, then level 1
                // at 0xF600 and 0xF700.
                int level = 0;
                int levelAdr = this.imagchnk[0].radr;
                int divisor = 4;
                while (level < maxLevel)
                {
                    int total = 0;
                    for (int p = 0; p < imgCount; p++)
                    {
                        // total counts only 0x5C369069 images with mixtex set that still have this
                        // level. The placement loop below checks only the level and mixtex.
                        if (this.chks[this.imagchnk[p].cid].type == 0x5C369069U && level < this.imagchnk[p].maxmips && this.imagchnk[p].mixtex != 0)
                        {
                            total += this.imagchnk[p].len;
                        }
                    }
                    int q = 0;
                    int adr = levelAdr - total / divisor;
                    while (q < imgCount)
                    {
                        if (level < this.imagchnk[q].maxmips && this.imagchnk[q].mixtex != 0)
                        {
                            this.imagchnk[q].mipsadr[level] = adr;
                            adr += this.imagchnk[q].len / divisor;
                        }
                        q++;
                    }
                    levelAdr -= total / divisor;
                    divisor *= 4;
                    level++;
                }
                // Images from other chunk types, and single-address 0x5C369069 images, then get
                // standalone positions with chained mip levels. This replaces any addresses given
                // to them above.
                for (int r = 0; r < imgCount; r++)
                {
                    if (this.chks[this.imagchnk[r].cid].type != 0x5C369069U)
                    {
                        this.imagchnk[r].radr = this.chks[this.imagchnk[r].cid].adr2 + this.imagchnk[r].bpadr;
                        int mip = 0;
                        int adr = this.imagchnk[r].radr;
                        int size = this.imagchnk[r].len;
                        while (mip < this.imagchnk[r].maxmips)
                        {
                            this.imagchnk[r].mipsadr[mip] = adr + size;
                            adr = this.imagchnk[r].mipsadr[mip];
                            size /= 4;
                            mip++;
                        }
                    }
                    else if (this.imagchnk[r].mixtex == 0 && this.chks[this.imagchnk[r].cid].type == 0x5C369069U)
                    {
                        this.imagchnk[r].radr = this.chks[this.imagchnk[r].cid].adr1 + this.imagchnk[r].bpadr;
                        int mip = 0;
                        int adr = this.imagchnk[r].radr;
                        int size = this.imagchnk[r].len;
                        while (mip < this.imagchnk[r].maxmips)
                        {
                            this.imagchnk[r].mipsadr[mip] = adr + size;
                            adr = this.imagchnk[r].mipsadr[mip];
                            size /= 4;
                            mip++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one MeshContiner for each 0xE26C9B5D chunk with more than one address, in adr2
        /// order. Each gets both unpacked blocks and the chunk's two addresses. The method also
        /// sets imgbadr to the lowest such adr2, replacing the value FindFImgadr already used,
        /// since LoadIFFFile calls this second. The test flag is only passed on.
        /// </summary>
        private void FindMeshs(bool test)
        {
            List<ChunkINFO> sl = new List<ChunkINFO>(this.chks);
            sl.Sort(this.SortChunkByAdr2);
            int firstIndex = -1;
            int meshCount = 0;
            for (int i = 0; i < this.chnum; i++)
            {
                if (sl[i].type == 0xE26C9B5DU && sl[i].adrnum > 1)
                {
                    if (firstIndex == -1)
                    {
                        this.imgbadr = sl[i].adr2;
                        firstIndex = i;
                    }
                    meshCount++;
                }
            }
            this.meshs = new MeshContiner[meshCount];
            int j = 0;
            int index = 0;
            while (j < this.chnum)
            {
                if (sl[j].type == 0xE26C9B5DU && sl[j].adrnum > 1)
                {
                    // The chunk's table index sid is passed along; GetMeshList later indexes chks
                    // with the mesh's CID.
                    this.meshs[index] = new MeshContiner(this.finfo.data, sl[j].adr1, this.fdata.data, sl[j].adr2, sl[j].sid, test);
                    index++;
                }
                j++;
            }
        }

        /// <summary>
        /// Ascending comparator on adr2 for List.Sort; chunks without a second address (adr2 = -1)
        /// come first. List.Sort is not stable, so chunks with equal adr2 can end up in either
        /// order.
        /// </summary>
        private int SortChunkByAdr2(ChunkINFO a, ChunkINFO b)
        {
            if (a.adr2 > b.adr2)
            {
                return 1;
            }
            if (a.adr2 == b.adr2)
            {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Overwrites the file the data was loaded from.
        /// </summary>
        public void Save()
        {
            this.Save(this.fname);
        }

        /// <summary>
        /// Rebuilds the file from datbuf, the bytes last loaded or saved, and the current finfo,
        /// fdata and othchunk contents. It reads three header values: the tail offset at 8 (read
        /// with ReadBInt32, as at load), finfo's address at 0x34, which is also the length of the
        /// header copied as is, and fdata's address at 0x54. The new bytes replace datbuf before
        /// being written to ffname, so a later Save starts from this layout.
        /// </summary>
        public void Save(string ffname)
        {
            BigEndianReader bigEndianReader = new BigEndianReader(new MemoryStream(this.datbuf));
            MemoryStream baseStream = new MemoryStream();
            BigEndianWriter bigEndianWriter = new BigEndianWriter(baseStream);
            bigEndianReader.BaseStream.Position = 8;
            int tailAdr = bigEndianReader.ReadBInt32();
            bigEndianReader.BaseStream.Position = 0x34;
            int headLen = bigEndianReader.ReadInt32();
            bigEndianReader.BaseStream.Position = 0x54;
            int dataAdr = bigEndianReader.ReadInt32();
            bigEndianReader.BaseStream.Position = 0;
            // When fdata was stored raw, finfo.data and fdata.data are written as they are in
            // memory. Only the extra blocks' address fields are patched; the fields at 8, 0x38 and
            // 0x54 keep their old values.
            if (this.fdata.isRaw)
            {
                bigEndianWriter.Write(bigEndianReader.ReadBytes(headLen));
                bigEndianWriter.Write(this.finfo.data);
                if (this.zlibcount > 1)
                {
                    bigEndianWriter.Write(this.fdata.data);
                }
                // Each extra block i is appended at the current end, and its new offset goes into
                // the adr field of its 32-byte header entry at i * 0x20 + 0x34, which is 0x74 for
                // i = 2. The writer then returns to the end before writing the data.
                for (int i = 2; i < this.zlibcount; i++)
                {
                    int adr = (int)bigEndianWriter.BaseStream.Length;
                    bigEndianWriter.BaseStream.Position = i * 0x20 + 0x34;
                    bigEndianWriter.Write(adr);
                    bigEndianWriter.BaseStream.Position = adr;
                    bigEndianWriter.Write(this.othchunk[i - 2].data);
                }
                bigEndianReader.BaseStream.Position = tailAdr;
                bigEndianWriter.Write(bigEndianReader.ReadBytes((int)bigEndianReader.BaseStream.Length - tailAdr));
            }
            else
            {
                // A compressed finfo keeps its 16-byte block header, copied together with the file
                // header. After compressing, the writer steps back 8 bytes, overwrites the third
                // field with packedLen + 16, and skips the fourth field to reach the end of the
                // header. The other fields, including the unpacked length, keep their copied
                // values.
                bigEndianWriter.Write(bigEndianReader.ReadBytes(headLen + (this.finfo.isRaw ? 0 : 16)));
                int packedLen = this.finfo.data.Length;
                // packed is sized to the unpacked length; compress2 replaces packedLen with the
                // number of bytes it produced.
                byte[] packed = new byte[packedLen];
                if (this.finfo.isRaw)
                {
                    bigEndianWriter.Write(this.finfo.data);
                }
                else
                {
                    ZLib.compress2(packed, ref packedLen, this.finfo.data, this.finfo.data.Length, ZLibCompressionLevel.Z_BEST_COMPRESSION);
                    baseStream.Seek(-8, SeekOrigin.Current);
                    bigEndianWriter.WriteB(packedLen + 16);
                    baseStream.Seek(4, SeekOrigin.Current);
                    bigEndianWriter.Write(packed, 0, packedLen);
                }
                if (this.zlibcount > 1)
                {
                    // dataAdr becomes the write position of fdata's block. Its distance from
                    // headLen is stored as finfo's stored length at 0x38, and the position itself
                    // as fdata's address at 0x54. fdata's own 16-byte block header is then copied
                    // from its old place.
                    bigEndianReader.BaseStream.Position = dataAdr;
                    dataAdr = (int)bigEndianWriter.BaseStream.Position;
                    baseStream.Position = 0x38;
                    bigEndianWriter.Write(dataAdr - headLen);
                    baseStream.Position = 0x54;
                    bigEndianWriter.Write(dataAdr);
                    baseStream.Position = dataAdr;
                    bigEndianWriter.Write(bigEndianReader.ReadBytes(16));
                    // This branch only runs when fdata was compressed, so fdata is always
                    // recompressed here and its length field is patched the same way.
                    packedLen = this.fdata.data.Length;
                    packed = new byte[packedLen];
                    ZLib.compress2(packed, ref packedLen, this.fdata.data, this.fdata.data.Length, ZLibCompressionLevel.Z_BEST_COMPRESSION);
                    baseStream.Seek(-8, SeekOrigin.Current);
                    bigEndianWriter.WriteB(packedLen + 16);
                    baseStream.Seek(4, SeekOrigin.Current);
                    bigEndianWriter.Write(packed, 0, packedLen);
                }
                for (int i = 2; i < this.zlibcount; i++)
                {
                    int adr = (int)bigEndianWriter.BaseStream.Length;
                    bigEndianWriter.BaseStream.Position = i * 0x20 + 0x34;
                    bigEndianWriter.Write(adr);
                    bigEndianWriter.BaseStream.Position = adr;
                    bigEndianWriter.Write(this.othchunk[i - 2].data);
                }
                // tailPos records where the copied tail lands, so the offset at 8 can be rewritten
                // with WriteB, the byte order ReadBInt32 read it with. fdata's stored length at
                // 0x58 gets packedLen + 16, the compressed fdata size from above.
                int tailPos = (int)bigEndianWriter.BaseStream.Length;
                bigEndianReader.BaseStream.Position = tailAdr;
                bigEndianWriter.Write(bigEndianReader.ReadBytes((int)bigEndianReader.BaseStream.Length - tailAdr));
                baseStream.Position = 8;
                bigEndianWriter.WriteB(tailPos);
                if (this.zlibcount > 1)
                {
                    baseStream.Position = 0x58;
                    bigEndianWriter.Write(packedLen + 16);
                }
            }
            bigEndianWriter.Flush();
            // Later saves read header and tail from this new image.
            this.datbuf = baseStream.ToArray();
            File.WriteAllBytes(ffname, this.datbuf);
        }

        /// <summary>
        /// Reads the whole file into datbuf and keeps its path for Save() and ExpRawData, then
        /// parses it.
        /// </summary>
        public string LoadIFFFile(string fffname, bool test)
        {
            this.fname = fffname;
            this.datbuf = File.ReadAllBytes(fffname);
            return this.LoadIFFFile(test);
        }

        /// <summary>
        /// Parses datbuf and returns a status string: one value for an unrecognised first word,
        /// "adformat" when the first word is 0x305098F0, and a success value after a full parse of
        /// data starting with 0x94EF3BFF. The accepted layout is a fixed header, then 32-byte block
        /// entries (finfo, fdata when zlibcount &gt; 1, then the rest), then a chunk table, with
        /// the blocks at the offsets given in their entries.
        /// </summary>
        private string LoadIFFFile(bool test)
        {
            BigEndianReader bigEndianReader = new BigEndianReader(new MemoryStream(this.datbuf));
            uint magic = bigEndianReader.ReadBUInt32();
            if (magic != 0x305098F0U)
            {
                if (magic != 0x94EF3BFFU)
                {
                    bigEndianReader.Close();
                    return "格式未知";
                }
                // Skips the fields at 4, 8 and 12. zlibcount sits at 16, chnum at 24 and filetype
                // at 28, and finfo's entry starts at 32, which puts its adr at 0x34, where Save
                // reads it.
                bigEndianReader.ReadInt32();
                bigEndianReader.ReadBInt32();
                bigEndianReader.ReadInt32();
                this.zlibcount = bigEndianReader.ReadInt32();
                this.othchunk = new List<ZLIBCHUNK>();
                bigEndianReader.ReadInt32();
                this.chnum = bigEndianReader.ReadInt32();
                this.chks = new ChunkINFO[this.chnum];
                this.filetype = bigEndianReader.ReadInt32();
                this.finfo._0x00 = bigEndianReader.ReadUInt32();
                this.finfo._0x04 = bigEndianReader.ReadUInt32();
                this.finfo.type = bigEndianReader.ReadInt32();
                this.finfo._Length = bigEndianReader.ReadInt32();
                this.finfo._0x10 = bigEndianReader.ReadInt32();
                this.finfo.adr = bigEndianReader.ReadInt32();
                this.finfo.zliblen = bigEndianReader.ReadInt32();
                this.finfo._0x1c = bigEndianReader.ReadInt32();
                // With a single block there is no fdata entry and fdata.data becomes an empty
                // array; fdata's other fields keep their previous values.
                if (this.zlibcount > 1)
                {
                    this.fdata._0x00 = bigEndianReader.ReadUInt32();
                    this.fdata._0x04 = bigEndianReader.ReadUInt32();
                    this.fdata.type = bigEndianReader.ReadInt32();
                    this.fdata._Length = bigEndianReader.ReadInt32();
                    this.fdata._0x10 = bigEndianReader.ReadInt32();
                    this.fdata.adr = bigEndianReader.ReadInt32();
                    this.fdata.zliblen = bigEndianReader.ReadInt32();
                    this.fdata._0x1c = bigEndianReader.ReadInt32();
                }
                else
                {
                    this.fdata.data = new byte[0];
                }
                // Extra blocks are read exactly as stored (zliblen bytes at adr) and are not
                // unpacked. The reader returns to the entry list after each one, and Save writes
                // them back unchanged.
                for (int i = 2; i < this.zlibcount; i++)
                {
                    ZLIBCHUNK item = default(ZLIBCHUNK);
                    item._0x00 = bigEndianReader.ReadUInt32();
                    item._0x04 = bigEndianReader.ReadUInt32();
                    item.type = bigEndianReader.ReadInt32();
                    item._Length = bigEndianReader.ReadInt32();
                    item._0x10 = bigEndianReader.ReadInt32();
                    item.adr = bigEndianReader.ReadInt32();
                    item.zliblen = bigEndianReader.ReadInt32();
                    item._0x1c = bigEndianReader.ReadInt32();
                    long position = bigEndianReader.BaseStream.Position;
                    bigEndianReader.BaseStream.Position = item.adr;
                    item.data = bigEndianReader.ReadBytes(item.zliblen);
                    bigEndianReader.BaseStream.Position = position;
                    item.isRaw = false;
                    this.othchunk.Add(item);
                }
                if (this.filetype != 69 && this.filetype != 101)
                {
                    int skipCount = bigEndianReader.ReadInt32();
                    bigEndianReader.BaseStream.Position += skipCount * 8;
                }
                // The chunk table starts at filetype + 27 plus one 4-byte slot per chunk; for
                // filetype 69 that is 96 + chnum * 4.
                bigEndianReader.BaseStream.Position = this.filetype + 27;
                bigEndianReader.BaseStream.Position += this.chnum * 4;
                // Each table entry is ID, type, adrnum and adr1, followed by adrnum - 1 further
                // addresses. adr2 stays -1 unless adrnum is 2 (the next value) or 3 (the value
                // after that). For adrnum above 3 the extra addresses are skipped. sid records the
                // table index used by cid and mesh lookups.
                for (int i = 0; i < this.chnum; i++)
                {
                    this.chks[i].ID = bigEndianReader.ReadUInt32();
                    this.chks[i].type = bigEndianReader.ReadUInt32();
                    this.chks[i].adrnum = bigEndianReader.ReadInt32();
                    this.chks[i].adr1 = bigEndianReader.ReadInt32();
                    this.chks[i].adr2 = -1;
                    this.chks[i].realadr = -1;
                    this.chks[i].sid = i;
                    if (this.chks[i].adrnum == 2)
                    {
                        this.chks[i].adr2 = bigEndianReader.ReadInt32();
                    }
                    else if (this.chks[i].adrnum == 3)
                    {
                        bigEndianReader.ReadInt32();
                        this.chks[i].adr2 = bigEndianReader.ReadInt32();
                    }
                    else if (this.chks[i].adrnum > 3)
                    {
                        bigEndianReader.BaseStream.Position += this.chks[i].adrnum * 4 - 4;
                    }
                }
                // A block that does not start with 0x5A4C4942 is taken raw: zliblen bytes from
                // adr. Otherwise its 16-byte header gives the unpacked length (second field) and
                // the packed length plus 16 (third field). The packed bytes after the header are
                // then inflated into a buffer of exactly the unpacked length. isRaw tells Save
                // which way to write the block back.
                bigEndianReader.BaseStream.Position = this.finfo.adr;
                if (bigEndianReader.ReadBUInt32() != 0x5A4C4942U)
                {
                    bigEndianReader.BaseStream.Position = this.finfo.adr;
                    this.finfo.data = bigEndianReader.ReadBytes(this.finfo.zliblen);
                    this.finfo.isRaw = true;
                }
                else
                {
                    int rawLen = bigEndianReader.ReadBInt32();
                    int packedLen = bigEndianReader.ReadBInt32() - 16;
                    bigEndianReader.ReadInt32();
                    byte[] buf = bigEndianReader.ReadBytes(packedLen);
                    this.finfo.data = new byte[rawLen];
                    ZLib.uncompress(this.finfo.data, ref rawLen, buf, buf.Length);
                    this.finfo.isRaw = false;
                }
                if (this.zlibcount > 1)
                {
                    bigEndianReader.BaseStream.Position = this.fdata.adr;
                    if (bigEndianReader.ReadBUInt32() != 0x5A4C4942U)
                    {
                        bigEndianReader.BaseStream.Position = this.fdata.adr;
                        this.fdata.data = bigEndianReader.ReadBytes(this.fdata.zliblen);
                        this.fdata.isRaw = true;
                    }
                    else
                    {
                        int rawLen2 = bigEndianReader.ReadBInt32();
                        int packedLen2 = bigEndianReader.ReadBInt32() - 16;
                        bigEndianReader.ReadInt32();
                        byte[] buf2 = bigEndianReader.ReadBytes(packedLen2);
                        this.fdata.data = new byte[rawLen2];
                        ZLib.uncompress(this.fdata.data, ref rawLen2, buf2, buf2.Length);
                        this.fdata.isRaw = false;
                    }
                }
                bigEndianReader.Close();
                // Order matters: both searches read the unpacked finfo.data, and FindMeshs
                // overwrites imgbadr after FindFImgadr has used it.
                this.FindFImgadr();
                this.FindMeshs(test);
                return "成功";
            }
            bigEndianReader.Close();
            return "adformat";
        }

        /// <summary>
        /// Builds a "WxH " label, followed by a format name for type codes 1, 5, -43, -13 and -23;
        /// any other code gets the size alone.
        /// </summary>
        public string GetImgChunkInfo(int i)
        {
            string text = string.Format("{0}x{1} ", this.imagchnk[i].w, this.imagchnk[i].h);
            if (this.imagchnk[i].type == 1)
            {
                text += "DXT1";
            }
            else if (this.imagchnk[i].type == 5)
            {
                text += "DXT5";
            }
            else if (this.imagchnk[i].type == -43)
            {
                text += "RGBA";
            }
            else if (this.imagchnk[i].type == -13)
            {
                text += "LA";
            }
            else if (this.imagchnk[i].type == -23)
            {
                text += "P8";
            }
            return text;
        }

        public int GetSelectImgMaxMip(int i)
        {
            return this.imagchnk[i].maxmips;
        }

        /// <summary>
        /// Label for mip level mips. The level is capped at maxmips and forced to 0 when the
        /// texture has no mip field, and both sides are divided by 2^level, so a 512x256 texture at
        /// level 2 reads "128x64". This numbering matches SelectChunk's miplay.
        /// </summary>
        public string GetImgChunkInfo(int i, int mips)
        {
            if (this.imagchnk[i].maxmips < mips)
            {
                mips = this.imagchnk[i].maxmips;
            }
            if (this.imagchnk[i].mips == 0)
            {
                mips = 0;
            }
            mips = (int)Math.Pow(2.0, mips);
            string text = string.Format("{0}x{1} ", this.imagchnk[i].w / mips, this.imagchnk[i].h / mips);
            if (this.imagchnk[i].type == 1)
            {
                text += "DXT1";
            }
            else if (this.imagchnk[i].type == 5)
            {
                text += "DXT5";
            }
            else if (this.imagchnk[i].type == -43)
            {
                text += "RGBA";
            }
            else if (this.imagchnk[i].type == -13)
            {
                text += "AL";
            }
            else if (this.imagchnk[i].type == -23)
            {
                text += "P8";
            }
            return text;
        }

        /// <summary>
        /// Returns a new nw x nh bitmap. Its alpha comes from a direct resize of bbm, and its
        /// colour channels come from a second resize of bbm after an in-memory BMP encode and
        /// decode. Pixels are merged one at a time with GetPixel and SetPixel. bbm is left
        /// undisposed for the caller, who also owns the result. nw and nh must be positive, because
        /// Bitmap rejects a zero size.
        /// </summary>
        public Bitmap ResizeBMP(Bitmap bbm, int nw, int nh)
        {
            Bitmap bitmap = new Bitmap(bbm, new Size(nw, nh));
            MemoryStream memoryStream = new MemoryStream();
            bbm.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
            Bitmap streamBmp = new Bitmap(memoryStream);
            Bitmap colorBmp = new Bitmap(streamBmp, new Size(nw, nh));
            for (int i = 0; i < colorBmp.Height; i++)
            {
                for (int j = 0; j < colorBmp.Width; j++)
                {
                    Color pixel = bitmap.GetPixel(j, i);
                    pixel = Color.FromArgb(pixel.A, colorBmp.GetPixel(j, i));
                    bitmap.SetPixel(j, i, pixel);
                }
            }
            colorBmp.Dispose();
            streamBmp.Dispose();
            memoryStream.Dispose();
            return bitmap;
        }

        /// <summary>
        /// Only the extension decides the decoder: .dds goes through IMGDECODE and everything else
        /// through GDI+.
        /// </summary>
        private Bitmap LoadIMGFile(string ifname)
        {
            string text = Path.GetExtension(ifname).ToLower();
            if (text != ".dds")
            {
                return new Bitmap(ifname);
            }
            return IMGDECODE.LoadDDS(ifname);
        }

        /// <summary>
        /// Compares an import file with texture id. Non-DDS files return 1 if GDI+ can open them
        /// and -1 otherwise. For DDS the method reads the height at 12, the width at 16 and a
        /// format code. An unsupported format gives -1, different dimensions give 2, a different
        /// format gives 1, and an exact match gives 0, which is the only case where ImpImg copies
        /// DDS bytes directly.
        /// </summary>
        public int CheckIMPImg(int id, string ifname)
        {
            string text = Path.GetExtension(ifname).ToLower();
            if (text != ".dds")
            {
                try
                {
                    new Bitmap(ifname).Dispose();
                    return 1;
                }
                catch
                {
                    return -1;
                }
            }
            BigEndianReader bigEndianReader = new BigEndianReader(File.OpenRead(ifname));
            bigEndianReader.BaseStream.Position = 12;
            int height = bigEndianReader.ReadInt32();
            int width = bigEndianReader.ReadInt32();
            // The byte at 87 minus 48 is the format code, so codes 1 and 5 come straight from it.
            // When that byte is 0 (code -48), the next byte is used instead, with 16 mapped to -13
            // and 32 to -43. Code -23 is never accepted here.
            bigEndianReader.BaseStream.Position = 87;
            int type = bigEndianReader.ReadByte() - 48;
            if (type == -48)
            {
                type = bigEndianReader.ReadByte();
                if (type == 16)
                {
                    type = -13;
                }
                else if (type == 32)
                {
                    type = -43;
                }
            }
            bigEndianReader.Close();
            if (type != -43 && type != -13 && type != 1 && type != 5)
            {
                return -1;
            }
            // Size is checked before format, so a DDS with both wrong dimensions and wrong format
            // reports 2.
            if (height != this.imagchnk[id].h || width != this.imagchnk[id].w)
            {
                return 2;
            }
            if (type != this.imagchnk[id].type)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Writes a new image over texture id in memory: into finfo.data when mixtex is 0,
        /// otherwise into fdata.data. The MemoryStream wraps the existing array and cannot grow, so
        /// every write must fit inside it. Nothing reaches disk until Save.
        /// </summary>
        public void ImpImg(int id, string ifname)
        {
            MemoryStream memoryStream = new MemoryStream(this.fdata.data);
            if (this.imagchnk[id].mixtex == 0)
            {
                memoryStream = new MemoryStream(this.finfo.data);
            }
            BigEndianWriter bigEndianWriter = new BigEndianWriter(memoryStream);
            // Any non-zero check result re-encodes. The picture is resized to the texture's size
            // and encoded in the texture's type at radr. If the texture has a mip field, each
            // level k is resized from the full source to w/2^(k+1) x h/2^(k+1) and written at
            // mipsadr[k].
            if (this.CheckIMPImg(id, ifname) != 0)
            {
                Bitmap bitmap = this.LoadIMGFile(ifname);
                Bitmap bbm = this.ResizeBMP(bitmap, this.imagchnk[id].w, this.imagchnk[id].h);
                bigEndianWriter.BaseStream.Position = this.imagchnk[id].radr;
                bigEndianWriter.Write(IMGDECODE.EncodeDDS(bbm, this.imagchnk[id].type));
                if (this.imagchnk[id].mips != 0)
                {
                    int mip = 0;
                    int div = 2;
                    while (mip < this.imagchnk[id].maxmips)
                    {
                        bbm = this.ResizeBMP(bitmap, this.imagchnk[id].w / div, this.imagchnk[id].h / div);
                        div *= 2;
                        bigEndianWriter.BaseStream.Position = this.imagchnk[id].mipsadr[mip];
                        bigEndianWriter.Write(IMGDECODE.EncodeDDS(bbm, this.imagchnk[id].type));
                        mip++;
                    }
                }
                bitmap.Dispose();
            }
            else
            {
                // Exact DDS match: len bytes of the base level are copied unchanged from offset
                // 128, just after the DDS header.
                BigEndianReader bigEndianReader = new BigEndianReader(File.OpenRead(ifname));
                bigEndianReader.BaseStream.Position = 128;
                bigEndianWriter.BaseStream.Position = this.imagchnk[id].radr;
                bigEndianWriter.Write(bigEndianReader.ReadBytes(this.imagchnk[id].len));
                if (this.imagchnk[id].mips != 0)
                {
                    // The byte at 28 is taken as the file's mip count. If it covers maxmips, each
                    // level is copied in order from just after the base, with sizes len/4, len/16
                    // and so on; a 16384-byte base gives 4096, then 1024. Otherwise the levels are
                    // regenerated from the decoded DDS, as in the re-encode path.
                    bigEndianReader.BaseStream.Position = 28;
                    if (bigEndianReader.ReadByte() >= this.imagchnk[id].maxmips)
                    {
                        int mip = 0;
                        int srcAdr = 128 + this.imagchnk[id].len;
                        int div = 4;
                        while (mip < this.imagchnk[id].maxmips)
                        {
                            bigEndianReader.BaseStream.Position = srcAdr;
                            bigEndianWriter.BaseStream.Position = this.imagchnk[id].mipsadr[mip];
                            bigEndianWriter.Write(bigEndianReader.ReadBytes(this.imagchnk[id].len / div));
                            srcAdr += this.imagchnk[id].len / div;
                            div *= 4;
                            mip++;
                        }
                    }
                    else
                    {
                        Bitmap bitmap2 = this.LoadIMGFile(ifname);
                        int mip = 0;
                        int div = 2;
                        while (mip < this.imagchnk[id].maxmips)
                        {
                            Bitmap bbm2 = this.ResizeBMP(bitmap2, this.imagchnk[id].w / div, this.imagchnk[id].h / div);
                            div *= 2;
                            bigEndianWriter.BaseStream.Position = this.imagchnk[id].mipsadr[mip];
                            bigEndianWriter.Write(IMGDECODE.EncodeDDS(bbm2, this.imagchnk[id].type));
                            mip++;
                        }
                    }
                }
                bigEndianReader.Close();
            }
            bigEndianWriter.Flush();
            // ToArray copies the stream back into the block it came from. The length is unchanged
            // because the wrapped array cannot grow.
            if (this.imagchnk[id].mixtex == 0)
            {
                this.finfo.data = memoryStream.ToArray();
            }
            else
            {
                this.fdata.data = memoryStream.ToArray();
            }
            bigEndianWriter.Close();
        }

        /// <summary>
        /// Exports texture id according to the extension. .dds passes only the base-level bytes
        /// (len bytes at radr) to IMGDECODE.SaveDDS, together with size and type. .png and .bmp
        /// save the decoded base level, and any other extension writes nothing.
        /// </summary>
        public void SaveIMG(int id, string sname)
        {
            string text = Path.GetExtension(sname).ToLower();
            if (text == ".dds")
            {
                IMGINFO sinfo = new IMGINFO
                {
                    h = this.imagchnk[id].h,
                    w = this.imagchnk[id].w,
                    type = this.imagchnk[id].type,
                    pos = this.imagchnk[id].radr,
                    length = this.imagchnk[id].len
                };
                if (this.imagchnk[id].mixtex == 0)
                {
                    IMGDECODE.SaveDDS(new BigEndianReader(new MemoryStream(this.finfo.data))
                    {
                        BaseStream =
                        {
                            Position = this.imagchnk[id].radr
                        }
                    }.ReadBytes(this.imagchnk[id].len), sinfo, sname);
                    return;
                }
                IMGDECODE.SaveDDS(new BigEndianReader(new MemoryStream(this.fdata.data))
                {
                    BaseStream =
                    {
                        Position = this.imagchnk[id].radr
                    }
                }.ReadBytes(this.imagchnk[id].len), sinfo, sname);
                return;
            }
            else
            {
                // miplay 0 selects the base level.
                Bitmap bitmap = this.SelectChunk(id, 0);
                if (text == ".png")
                {
                    bitmap.Save(sname, System.Drawing.Imaging.ImageFormat.Png);
                    return;
                }
                if (text == ".bmp")
                {
                    bitmap.Save(sname, System.Drawing.Imaging.ImageFormat.Bmp);
                }
                return;
            }
        }

        /// <summary>
        /// Decodes the base level only, reading len bytes at radr from the block chosen by mixtex.
        /// </summary>
        public Bitmap SelectChunk(int id)
        {
            IMGINFO sinfo = new IMGINFO
            {
                h = this.imagchnk[id].h,
                w = this.imagchnk[id].w,
                type = this.imagchnk[id].type,
                pos = this.imagchnk[id].radr,
                length = this.imagchnk[id].len
            };
            if (this.imagchnk[id].mixtex == 0)
            {
                return IMGDECODE.DecodeDDS(new BigEndianReader(new MemoryStream(this.finfo.data))
                {
                    BaseStream =
                    {
                        Position = this.imagchnk[id].radr
                    }
                }.ReadBytes(sinfo.length), sinfo);
            }
            return IMGDECODE.DecodeDDS(new BigEndianReader(new MemoryStream(this.fdata.data))
            {
                BaseStream =
                {
                    Position = this.imagchnk[id].radr
                }
            }.ReadBytes(sinfo.length), sinfo);
        }

        /// <summary>
        /// Decodes one level of texture id from finfo.data or fdata.data, depending on mixtex.
        /// Width and height are halved, and length quartered, once for each step below the base.
        /// </summary>
        public Bitmap SelectChunk(int id, int miplay)
        {
            IMGINFO sinfo = new IMGINFO
            {
                h = this.imagchnk[id].h,
                w = this.imagchnk[id].w,
                type = this.imagchnk[id].type,
                pos = this.imagchnk[id].radr,
                length = this.imagchnk[id].len
            };
            // miplay 0 or less means the base image, and miplay n (n ≥ 1) means mip index n - 1,
            // capped at the last mip. For a 256x256 texture with len 32768 and miplay 2, index 1
            // is read at mipsadr[1] as 64x64 with length 2048. With maxmips 0 the index becomes -1
            // and the base is used.
            miplay--;
            if (this.imagchnk[id].maxmips <= miplay)
            {
                miplay = this.imagchnk[id].maxmips - 1;
            }
            if (this.imagchnk[id].mixtex == 0)
            {
                BigEndianReader bigEndianReader = new BigEndianReader(new MemoryStream(this.finfo.data))
                {
                    BaseStream =
                    {
                        Position = this.imagchnk[id].radr
                    }
                };
                // The mip is only used when the texture has a mip field; otherwise the base image
                // is decoded whatever miplay says.
                if (this.imagchnk[id].mips != 0 && miplay >= 0)
                {
                    for (int i = 0; i <= miplay; i++)
                    {
                        sinfo.h /= 2;
                        sinfo.w /= 2;
                        sinfo.length /= 4;
                    }
                    bigEndianReader.BaseStream.Position = this.imagchnk[id].mipsadr[miplay];
                }
                return IMGDECODE.DecodeDDS(bigEndianReader.ReadBytes(sinfo.length), sinfo);
            }
            BigEndianReader bigEndianReader2 = new BigEndianReader(new MemoryStream(this.fdata.data))
            {
                BaseStream =
                {
                    Position = this.imagchnk[id].radr
                }
            };
            if (this.imagchnk[id].mips != 0 && miplay >= 0)
            {
                for (int j = 0; j <= miplay; j++)
                {
                    sinfo.h /= 2;
                    sinfo.w /= 2;
                    sinfo.length /= 4;
                }
                bigEndianReader2.BaseStream.Position = this.imagchnk[id].mipsadr[miplay];
            }
            return IMGDECODE.DecodeDDS(bigEndianReader2.ReadBytes(sinfo.length), sinfo);
        }

        public float[] SelectMeshView(int id)
        {
            return this.meshs[id].getViewData();
        }

        public string SelectMeshInfo(int id)
        {
            return this.meshs[id].GetMeshInfo();
        }

        /// <summary>
        /// Labels each mesh with its chunk's ID as eight hex digits, in meshs order.
        /// </summary>
        public string[] GetMeshList()
        {
            string[] array = new string[this.meshs.Length];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = this.chks[this.meshs[i].CID].ID.ToString("X8");
            }
            return array;
        }

        /// <summary>
        /// Labels each texture with its data offset radr in eight hex digits. The list index is the
        /// id the image methods expect, and textures that share radr get the same label.
        /// </summary>
        public string[] GetList()
        {
            string[] array = new string[this.imagchnk.Length];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = this.imagchnk[i].radr.ToString("X8");
            }
            return array;
        }

        /// <summary>
        /// Export is handled entirely by the mesh object.
        /// </summary>
        public void SaveModle(int id, string fname)
        {
            this.meshs[id].ExpN2KM(fname);
        }

        /// <summary>
        /// Only when ImpN2KM returns its success string are the mesh's updated finfo and fdata
        /// arrays taken over; otherwise this method leaves both blocks as they were. The result
        /// string is returned in either case.
        /// </summary>
        public string ImpModel(int id, string fname)
        {
            string result = this.meshs[id].ImpN2KM(fname);
            if (result == "导入成功")
            {
                this.finfo.data = this.meshs[id].UpdataFinf(this.finfo.data);
                this.fdata.data = this.meshs[id].UpdataFdata(this.fdata.data);
            }
            return result;
        }

        /// <summary>
        /// Entry count of the chunk table and the length of chks.
        /// </summary>
        private int chnum;

        /// <summary>
        /// Chunk table in file order; the index equals sid, and imagchnk cid values point into it.
        /// </summary>
        private ChunkINFO[] chks;

        /// <summary>
        /// One entry per texture, in the order FindFImgadr assigns; the indices are the ids used by
        /// the public image methods.
        /// </summary>
        private IMGChunkInfo[] imagchnk;

        private MeshContiner[] meshs;

        /// <summary>
        /// Path of the loaded file; Save() overwrites it and ExpRawData writes next to it.
        /// </summary>
        private string fname;

        /// <summary>
        /// File bytes as last loaded or saved; Save copies the header, entry table and tail from
        /// here.
        /// </summary>
        private byte[] datbuf;

        /// <summary>
        /// Base offset for packed textures in file types other than 69 and 101; FindMeshs reassigns
        /// it afterwards.
        /// </summary>
        private int imgbadr;

        /// <summary>
        /// Bytes placed before the first packed base image; computed in FindFImgadr.
        /// </summary>
        private int allmiplen;

        /// <summary>
        /// Header value at offset 28; 69 and 101 select the standalone texture layout.
        /// </summary>
        private int filetype;

        /// <summary>
        /// First block, unpacked. adr1 offsets and texture headers are read from it, and mixtex 0
        /// textures keep their pixels in it.
        /// </summary>
        private ZLIBCHUNK finfo;

        /// <summary>
        /// Second block, unpacked; an empty array when zlibcount is 1 or less. Texture data placed
        /// from adr2 and mesh data are read from it.
        /// </summary>
        private ZLIBCHUNK fdata;

        /// <summary>
        /// Blocks after the second, kept as stored.
        /// </summary>
        private List<ZLIBCHUNK> othchunk;

        /// <summary>
        /// Number of block entries in the header.
        /// </summary>
        private int zlibcount;

        private struct ChunkINFO
        {
            public uint ID;

            public uint type;

            /// <summary>
            /// Number of addresses in the table entry; decides which one becomes adr2.
            /// </summary>
            public int adrnum;

            /// <summary>
            /// Offset into finfo.data.
            /// </summary>
            public int adr1;

            /// <summary>
            /// -1 unless adrnum is 2 or 3; texture and mesh offsets in fdata start from it, and
            /// both searches sort by it.
            /// </summary>
            public int adr2;

            public int realadr;

            /// <summary>
            /// Index of this entry in chks, so sorted copies can refer back to it.
            /// </summary>
            public int sid;
        }

        private struct IMGChunkInfo
        {
            /// <summary>
            /// Index into chks of the chunk this texture came from.
            /// </summary>
            public int cid;

            public int w;

            public int h;

            /// <summary>
            /// Mip bytes from mipslen; 0 when there is no mip field.
            /// </summary>
            public int miplen;

            /// <summary>
            /// Offset of the base-level pixels in finfo.data when mixtex is 0, otherwise in
            /// fdata.data.
            /// </summary>
            public int radr;

            /// <summary>
            /// Base-level byte length; each mip level is taken as a quarter of the level above.
            /// </summary>
            public int len;

            /// <summary>
            /// Format code: 1, 5, -43, -13 or -23, as labelled by GetImgChunkInfo.
            /// </summary>
            public int type;

            /// <summary>
            /// Low four bits of the header byte at +103; 0 means no mip levels are read or written.
            /// </summary>
            public int mips;

            /// <summary>
            /// Number of addressed mip levels and the length of mipsadr.
            /// </summary>
            public int maxmips;

            /// <summary>
            /// Header value at +116 minus 1, plus 116 when mixtex is 0; added to adr1 or adr2.
            /// </summary>
            public int bpadr;

            /// <summary>
            /// Offset of the texture's header in finfo.data.
            /// </summary>
            public int infoadr;

            /// <summary>
            /// Offset of each mip level; index 0 is the half-size level.
            /// </summary>
            public int[] mipsadr;

            /// <summary>
            /// 0 when the pixels are in finfo.data, 1 when they are in fdata.data.
            /// </summary>
            public int mixtex;
        }

        /// <summary>
        /// One 32-byte block entry from the header plus the block's bytes; the field order matches
        /// the file, so adr is at +20 and zliblen at +24.
        /// </summary>
        private struct ZLIBCHUNK
        {
            public uint _0x00;

            public uint _0x04;

            public int type;

            public int _Length;

            public int _0x10;

            /// <summary>
            /// File offset of the block; Save rewrites it for fdata and for the extra blocks.
            /// </summary>
            public int adr;

            /// <summary>
            /// Size stored in the file; for a raw block, the number of bytes read.
            /// </summary>
            public int zliblen;

            public int _0x1c;

            /// <summary>
            /// Unpacked bytes for finfo and fdata, and stored bytes for othchunk entries.
            /// </summary>
            public byte[] data;

            /// <summary>
            /// True when the block lacked the compression marker; Save uses it to choose between
            /// writing as is and recompressing.
            /// </summary>
            public bool isRaw;
        }
    }
}
