/*
 * Holds one image's height, width, type code, byte length and position.
 */
namespace NBA2K12TEXTUREEDITOR
{
    public struct IMGINFO
    {
        public int h;
        public int w;
        public int type;
        public int length;
        public int pos;
    }
}
