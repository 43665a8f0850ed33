/*
 * Hosts a native renderer object in a form and drives it from the UI. The constructor allocates
 * and constructs the object, binds it to the panel's window handle and uploads a 2×2 starting
 * texture. A 10 ms timer then renders it continuously. The public update methods copy managed
 * arrays into temporary native buffers, pass them on and free them. The mouse handlers write
 * floats straight into the object at byte offsets 0 and 4 (rotation), 8 and 12 (drag) and 16
 * (wheel). Disposal destructs and frees the object through ReleaseRenderer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DXRender_4
{
    public class RenderForm : Form
    {
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Timer timerRender;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button button1;
        /// <summary>
        /// The form owns this object and ReleaseRenderer sets it to null. The mouse handlers
        /// dereference it with no null check, so it must be valid while the panel takes input.
        /// </summary>
        private unsafe DxTest* dxtest;
        private bool roat;
        private bool allowMove;
        private bool beginMove;
        private bool beginRot;
        private Point LastMousePos;

        public RenderForm()
        {
            InitializeComponent();
            panel1.MouseWheel += new MouseEventHandler(this.panel1_MouseWheel);

            unsafe
            {
                //新建
                DxTest* mem = (DxTest*)Module1.@new(4 * 3 * 4);
                DxTest* created = null;
                bool constructed = false;
                // If Construct throws, constructed stays false and the finally block frees the raw
                // memory. If allocation returned null, created stays null and nothing is freed.
                try
                {
                    if (mem != null)
                    {
                        created = Module1.Construct(mem);
                    }
                    constructed = true;
                }
                finally
                {
                    if (!constructed)
                    {
                        Module1.delete(mem);
                    }
                }
                dxtest = created;
                // Reading panel1.Handle creates the panel's window if it does not exist yet, so
                // the renderer always gets a real window.
                Module1.SetWindow(dxtest, (HWND__*)panel1.Handle.ToPointer());
                //写入纹理
                //desk为纹理像素，格式要正确
                //单位byte，四通道
                byte* desk = (byte*)Module1.@new(2 * 2 * 4);
                // The 16 bytes are 2×2 pixels of four one-byte channels each: bytes 0–3 are the
                // first pixel, 4–7 the second, and so on.
                desk[0] = 0xff;
                desk[1] = 0x00;
                desk[2] = 0x00;
                desk[3] = 0xff;
                desk[4] = 0x00;
                desk[5] = 0xff;
                desk[6] = 0x00;
                desk[7] = 0xff;
                desk[8] = 0x00;
                desk[9] = 0x00;
                desk[10] = 0xff;
                desk[11] = 0xff;
                desk[12] = 0x00;
                desk[13] = 0xff;
                desk[14] = 0xff;
                desk[15] = 0xff;
                Module1.SetTexture(dxtest, desk, 2, 2);
                Module1.delete(desk);
            }
            //旋转开关
            roat = true;
            allowMove = false;
            beginMove = false;
            beginRot = false;
        }

        /// <summary>
        /// Disposing components stops the render timer before the native object is destroyed.
        /// Nulling the pointer afterwards turns a second call into a no-op.
        /// </summary>
        private unsafe void ReleaseRenderer()
        {
            if (components != null)
            {
                components.Dispose();
            }
            if (dxtest == null) return;
            Module1.Destruct(dxtest);
            //回收内存
            Module1.delete(dxtest);
            this.dxtest = null;
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panel1 = new System.Windows.Forms.Panel();
            this.button1 = new System.Windows.Forms.Button();
            this.timerRender = new System.Windows.Forms.Timer(this.components);
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.button1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(594, 575);
            this.panel1.TabIndex = 0;
            this.panel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseDown);
            this.panel1.MouseEnter += new System.EventHandler(this.panel1_MouseEnter);
            this.panel1.MouseLeave += new System.EventHandler(this.panel1_MouseLeave);
            this.panel1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseMove);
            this.panel1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseUp);
            // 
            // button1
            // 
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.button1.Location = new System.Drawing.Point(12, 540);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "旋转";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // timerRender
            // 
            this.timerRender.Enabled = true;
            this.timerRender.Interval = 10;
            this.timerRender.Tick += new System.EventHandler(this.timerRender_Tick);
            // 
            // RenderForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(594, 575);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "RenderForm";
            this.Text = "RenderForm";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private unsafe void timerRender_Tick(object sender, EventArgs e)
        {
            //不停渲染
            Module1.Render(this.dxtest);
        }

        //更新网格
        public unsafe void UpdateDXMesh(float[] verts, int vertnum)
        {
            //转化点云数据位float*指针格式
            float* tempvert;
            // Each vertex is 8 floats, so 32 bytes; for example, vertnum = 1000 gives 8000 floats
            // and a 32000-byte request. A float count above 0x3FFFFFFF would overflow 32 bits once
            // multiplied by 4, so the maximum size is requested instead. A negative vertnum also
            // lands here, because its unsigned cast is huge.
            if ((uint)(vertnum * 8) > 1073741823) tempvert = (float*)Module1.@new(0xFFFFFFFF);
            else tempvert = (float*)Module1.@new((uint)(vertnum * 8*4));
            // verts must hold at least vertnum × 8 elements, or the array read throws.
            for (int i = 0; i < vertnum*8; i++)
            {
                tempvert[i] = verts[i];
            }
            //更新网格
            Module1.SetMesh(this.dxtest, tempvert, vertnum);
            Module1.delete(tempvert);
        }

        //重载
        //输入的是float指针
        public unsafe void UpdateDXMesh(float* verts, int vertnum)
        {
            // The caller's buffer is passed through unchanged and is not freed here.
            Module1.SetMesh(this.dxtest, verts, vertnum);
        }

        //更新纹理
        public unsafe void UpdateDXTex(byte[] rgba, int w, int h)
        {
            //转化位连续内存
            int num = w * h * 4;
            // The buffer is w × h × 4 bytes, for example 16 bytes for 2×2, and rgba must hold at
            // least that many.
            byte* tempRGBA = (byte*)Module1.@new((UInt32)(num));
            for (int i = 0; i < num; i++)
            {
                tempRGBA[i] = rgba[i];
            }
            //更新纹理
            Module1.SetTexture(this.dxtest, tempRGBA, w, h);
            Module1.delete(tempRGBA);
        }

        private unsafe void button1_Click(object sender, EventArgs e)
        {
            // Speed 7 means rotating and 0 means stopped. The Popup style marks the on state,
            // which matches the designer setting and the initial roat = true.
            roat = !roat;
            //如果为true则开启旋转
            if (roat)
            {
                //开启
                Module1.SetRotationSpeed(this.dxtest, 7.0f);
                button1.FlatStyle = FlatStyle.Popup;
            }
            else
            {
                //关闭
                Module1.SetRotationSpeed(this.dxtest, 0.0f);
                button1.FlatStyle = FlatStyle.Standard;
            }
        }

        private void panel1_MouseEnter(object sender, EventArgs e)
        {
            //允许鼠标操作
            allowMove = true;
        }

        private unsafe void panel1_MouseWheel(object sender, MouseEventArgs e)
        {
            if (allowMove)
            {
                // Delta is divided by 120 as integers before scaling. A delta of 120 adds 3 and
                // -240 subtracts 6, while a partial notch of 60 adds nothing.
                float* npos = (float*)((byte*)dxtest + 4 * 4);
                *npos += e.Delta / 120 * 3;
            }
        }

        //禁止鼠标旋转
        private void panel1_MouseLeave(object sender, EventArgs e)
        {
            //不允许鼠标操作
            allowMove = false;
            // Clearing both drag flags stops a drag from carrying on after the pointer returns to
            // the panel.
            beginMove = false;
            beginRot = false;
        }

        private unsafe void panel1_MouseMove(object sender, MouseEventArgs e)
        {
            // Screen coordinates are used throughout, matching how MouseDown records LastMousePos.
            // For example, moving 50 pixels right while rotating subtracts 0.5 at offset 0, and
            // moving 70 pixels while dragging changes offset 8 by 1.0.
            Point pos = Cursor.Position;
            // Rotation wins when both buttons are held.
            if (beginRot)
            {
                //旋转xz
                *(float*)dxtest = (float)(*(float*)dxtest - (pos.X - LastMousePos.X) / 100.0);
                *(float*)((byte*)dxtest + 4) = (float)(*(float*)((byte*)dxtest + 4) + (pos.Y - LastMousePos.Y) / 100.0);
            }
            else if (beginMove)
            {
                //拖动
                *(float*)((byte*)dxtest + 4 * 2) = (float)(*(float*)((byte*)dxtest + 4 * 2) - (pos.X - LastMousePos.X) / 70.0);
                *(float*)((byte*)dxtest + 4 * 3) = (float)(*(float*)((byte*)dxtest + 4 * 3) + (pos.Y - LastMousePos.Y) / 70.0);
            }
            // The position updates on every move, even when nothing is being dragged, so the next
            // delta starts from here.
            LastMousePos = pos;
        }

        private void panel1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                //左键
                beginRot = true;
                LastMousePos = Cursor.Position;
            }
            else if(e.Button == MouseButtons.Right)
            {
                //右键移动
                beginMove = true;
                LastMousePos = Cursor.Position;
            }
        }

        private void panel1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                //左键
                beginRot = false;
            }
            else if (e.Button == MouseButtons.Right)
            {
                //右键移动
                beginMove = false;
            }
        }

        /// <summary>
        /// Only the disposing path releases the renderer. The finally block makes sure base
        /// disposal still runs if the release throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    ReleaseRenderer();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
