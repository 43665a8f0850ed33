// Stand-in for the native DirectX renderer that DXRender_4 was built on (Module1, DxTest, HWND__).
// A renderer is not rebuilt here: this keeps what RenderForm hands it in the block and draws nothing.
using System;
using System.Runtime.InteropServices;

namespace DXRender_4
{
    /// <summary>
    /// The native window type; only pointers to it are passed.
    /// </summary>
    internal struct HWND__
    {
    }

    /// <summary>
    /// The renderer's block, 48 bytes. RenderForm writes the floats at 0, 4, 8, 12 and 16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct DxTest
    {
        public float RotationX;
        public float RotationY;
        public float PanX;
        public float PanY;
        public float Zoom;
        public float Speed;
        public IntPtr Window;
        public int TextureWidth;
        public int TextureHeight;
        public int VertexCount;
    }

    internal static unsafe class Module1
    {
        public static void* @new(uint size)
        {
            return Marshal.AllocHGlobal((IntPtr)(long)size).ToPointer();
        }

        public static void delete(void* p)
        {
            Marshal.FreeHGlobal((IntPtr)p);
        }

        public static DxTest* Construct(DxTest* p)
        {
            *p = default(DxTest);
            // RenderForm starts with rotation on.
            p->Speed = 7.0f;
            return p;
        }

        public static void Destruct(DxTest* p)
        {
            p->Window = IntPtr.Zero;
            p->TextureWidth = 0;
            p->TextureHeight = 0;
            p->VertexCount = 0;
        }

        public static void SetWindow(DxTest* p, HWND__* hwnd)
        {
            p->Window = (IntPtr)hwnd;
        }

        public static void SetRotationSpeed(DxTest* p, float speed)
        {
            p->Speed = speed;
        }

        public static void SetTexture(DxTest* p, byte* rgba, int w, int h)
        {
            p->TextureWidth = w;
            p->TextureHeight = h;
        }

        public static void SetMesh(DxTest* p, float* verts, int n)
        {
            p->VertexCount = n;
        }

        /// <summary>
        /// One frame: the stand-in draws nothing.
        /// </summary>
        public static void Render(DxTest* p)
        {
        }
    }
}
