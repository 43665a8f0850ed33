/*
 * Binds zlib's one-shot compress, compress2 and uncompress from zlib.dll through P/Invoke,
 * returning zlib's status codes as ZLibError.
 */
using System.Runtime.InteropServices;

namespace NBA2K12TEXTUREEDITOR
{
    public enum ZLibCompressionLevel
    {
        Z_NO_COMPRESSION = 0,
        Z_BEST_SPEED = 1,
        Z_BEST_COMPRESSION = 9,
        Z_DEFAULT_COMPRESSION = -1
    }

    /// <summary>
    /// zlib's return codes.
    /// </summary>
    public enum ZLibError
    {
        Z_OK = 0,
        Z_STREAM_END = 1,
        Z_NEED_DICT = 2,
        Z_ERRNO = -1,
        Z_STREAM_ERROR = -2,
        Z_DATA_ERROR = -3,
        Z_MEM_ERROR = -4,
        Z_BUF_ERROR = -5,
        Z_VERSION_ERROR = -6
    }

   
    public static class ZLib
    {
        /// <summary>
        /// destLength enters as dest's capacity and returns as bytes written; a too-small dest
        /// yields Z_BUF_ERROR.
        /// </summary>
        [DllImport("zlib.dll")]
        public static extern ZLibError compress(byte[] dest, ref int destLength, byte[] source, int sourceLength);
        [DllImport("zlib.dll")]
        public static extern ZLibError compress2(byte[] dest, ref int destLength, byte[] source, int sourceLength , ZLibCompressionLevel level);
        /// <summary>
        /// dest must already be sized for the full uncompressed output, so its length must be known
        /// beforehand.
        /// </summary>
        [DllImport("zlib.dll")]
        public static extern ZLibError uncompress(byte[] dest, ref int destLen, byte[] source , int sourceLen);
        
    }

}
