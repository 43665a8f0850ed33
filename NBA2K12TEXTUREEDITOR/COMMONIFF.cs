/*
 * Declares what a loaded container must provide: loading and saving the file, listing its images
 * and meshes, reading image mip levels as bitmaps, exporting and importing images and models, and
 * fetching mesh data for display.
 */
using System.Drawing;

namespace NBA2K12TEXTUREEDITOR
{
   interface COMMONIFF
    {
        void Save();
        void Save( string fname );
        string ImpModel(int id , string fname);
        void SaveModle( int id , string fname );
        string LoadIFFFile(string fffname, bool test);
        string FileType
        {
            get;
        }
        string[] GetList();
        string[] GetMeshList();
        int GetSelectImgMaxMip( int i );
        void ExpRawData();
        Bitmap SelectChunk(int id, int miplay );
        string GetImgChunkInfo(int i ,int mips );
        void SaveIMG(int id, string sname);
        int CheckIMPImg( int id,string ifname );
        void ImpImg( int id,string ifname );
        string SelectMeshInfo( int id);
        float[] SelectMeshView(int id);
    }
}
