/*
 * These tests create RenderForm windows and read back, through the DxTest block that its private
 * dxtest pointer points to, what each action hands Module1. Creation gives the panel's window and
 * a 2x2 texture. The tests also cover mesh and texture sizes, the button's rotation speed, left
 * drags for rotation and right drags for panning, and wheel zoom only while the cursor is over the
 * panel. Last comes freeing on dispose. Module1 here only stores these values in the block, so the
 * assertions read its fields.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using DXRender_4;
using Xunit;

// The windows of these tests share one Windows Forms thread under Mono: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The preview window on the renderer stand-in: what it hands the renderer, read back from
    /// the renderer's block. Needs a display (Xvfb).
    /// </summary>
    public unsafe class RenderFormTests
    {
        private static T Field<T>(RenderForm form, string name)
        {
            return (T)typeof(RenderForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// The delegate is emitted once and shared by every test.
        /// </summary>
        private static readonly Func<RenderForm, IntPtr> BlockOf = ReadBlock();

        /// <summary>
        /// Reads the private dxtest pointer; Mono's FieldInfo.GetValue fails on pointer fields.
        /// </summary>
        private static Func<RenderForm, IntPtr> ReadBlock()
        {
            // Owning the method by RenderForm with skipVisibility set lets its IL load a private
            // field.
            DynamicMethod get = new DynamicMethod("dxtest", typeof(IntPtr), new[] { typeof(RenderForm) }, typeof(RenderForm), true);
            ILGenerator il = get.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            // The raw pointer on the stack is returned as an IntPtr, since both are native-sized.
            il.Emit(OpCodes.Ldfld, typeof(RenderForm).GetField("dxtest", BindingFlags.NonPublic | BindingFlags.Instance));
            il.Emit(OpCodes.Ret);
            return (Func<RenderForm, IntPtr>)get.CreateDelegate(typeof(Func<RenderForm, IntPtr>));
        }

        private static DxTest* Block(RenderForm form)
        {
            // DxTest is sequential, so its fields can be read at the offsets the renderer uses.
            return (DxTest*)BlockOf(form);
        }

        /// <summary>
        /// Raises a control's event the way Windows Forms does, through its protected OnXxx method.
        /// </summary>
        private static void Raise(Control c, string name, EventArgs e)
        {
            // The name gets an "On" prefix, so "MouseDown" calls OnMouseDown, and a name with no
            // such method fails with a NullReferenceException.
            typeof(Control).GetMethod("On" + name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
        }

        [Fact]
        public void CreatingSetsTheRendererUpOnThePanelWithTheTestTexture()
        {
            using (RenderForm form = new RenderForm())
            {
                DxTest* block = Block(form);
                // The renderer gets the panel's handle, not the form's.
                Assert.Equal(Field<Panel>(form, "panel1").Handle, block->Window);
                Assert.Equal(2, block->TextureWidth);
                Assert.Equal(2, block->TextureHeight);
            }
        }

        [Fact]
        public void MeshesAndTexturesReachTheRenderer()
        {
            using (RenderForm form = new RenderForm())
            {
                // The array overload and the pointer overload both reach SetMesh with the vertex
                // count.
                form.UpdateDXMesh(new float[3 * 8], 3);
                Assert.Equal(3, Block(form)->VertexCount);
                float* verts = stackalloc float[5 * 8];
                form.UpdateDXMesh(verts, 5);
                Assert.Equal(5, Block(form)->VertexCount);
                // A 4x3 RGBA texture is 48 bytes.
                form.UpdateDXTex(new byte[4 * 3 * 4], 4, 3);
                Assert.Equal(4, Block(form)->TextureWidth);
                Assert.Equal(3, Block(form)->TextureHeight);
            }
        }

        [Fact]
        public void TheButtonTogglesRotation()
        {
            using (RenderForm form = new RenderForm())
            {
                // PerformClick only clicks a button that can be selected, so the form is shown
                // first.
                form.Show();
                Button button = Field<Button>(form, "button1");
                button.PerformClick();
                // Speed starts at 7 from Construct, so the first click stops rotation and the
                // second restores it.
                Assert.Equal(0f, Block(form)->Speed);
                Assert.Equal(FlatStyle.Standard, button.FlatStyle);
                button.PerformClick();
                Assert.Equal(7f, Block(form)->Speed);
                Assert.Equal(FlatStyle.Popup, button.FlatStyle);
            }
        }

        [Fact]
        public void DragsRotateAndPanAndTheWheelZoomsOverThePanel()
        {
            using (RenderForm form = new RenderForm())
            {
                form.Show();
                Panel panel = Field<Panel>(form, "panel1");
                DxTest* block = Block(form);
                // The event args carry (0, 0), so the drag is measured from Cursor.Position.
                Cursor.Position = new Point(100, 100);
                Raise(panel, "MouseDown", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                Cursor.Position = new Point(150, 120);
                Raise(panel, "MouseMove", new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
                Raise(panel, "MouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                // A move of 50 right and 20 down gives -50 / 100 on RotationX and 20 / 100 on
                // RotationY, and a left drag leaves the pan alone.
                Assert.Equal(-0.5f, block->RotationX, 4);
                Assert.Equal(0.2f, block->RotationY, 4);
                Assert.Equal(0f, block->PanX);

                Raise(panel, "MouseDown", new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0));
                Cursor.Position = new Point(80, 190);
                Raise(panel, "MouseMove", new MouseEventArgs(MouseButtons.Right, 0, 0, 0, 0));
                Assert.Equal(1f, block->PanX, 4);
                Assert.Equal(1f, block->PanY, 4);
                // The right drag pans and keeps the rotation that the left drag left.
                Assert.Equal(-0.5f, block->RotationX, 4);

                Raise(panel, "MouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
                // The wheel is ignored until MouseEnter has marked the cursor as over the panel.
                Assert.Equal(0f, block->Zoom);
                Raise(panel, "MouseEnter", EventArgs.Empty);
                Raise(panel, "MouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
                // One notch of 120 adds 3 to the zoom.
                Assert.Equal(3f, block->Zoom);
                Raise(panel, "MouseLeave", EventArgs.Empty);
                Raise(panel, "MouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
                // After MouseLeave, the wheel is ignored again.
                Assert.Equal(3f, block->Zoom);
            }
        }

        [Fact]
        public void DisposingReleasesTheRendererOnce()
        {
            RenderForm form = new RenderForm();
            form.Dispose();
            // Dispose clears the pointer, and a second Dispose must neither throw nor set it
            // again.
            Assert.True(Block(form) == null);
            form.Dispose();
            Assert.True(Block(form) == null);
        }
    }
}
