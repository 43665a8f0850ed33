namespace NBA2K12TEXTUREEDITOR
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.labelModelType = new System.Windows.Forms.Label();
            this.groupBoxImage = new System.Windows.Forms.GroupBox();
            this.listBoxImages = new System.Windows.Forms.ListBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.labelImgInfo = new System.Windows.Forms.Label();
            this.checkBoxMip = new System.Windows.Forms.CheckBox();
            this.numericMip = new System.Windows.Forms.NumericUpDown();
            this.buttonExportImg = new System.Windows.Forms.Button();
            this.buttonReplaceImg = new System.Windows.Forms.Button();
            this.groupBoxMesh = new System.Windows.Forms.GroupBox();
            this.listBoxMeshes = new System.Windows.Forms.ListBox();
            this.labelMeshInfo = new System.Windows.Forms.Label();
            this.buttonExportMesh = new System.Windows.Forms.Button();
            this.buttonReplaceMesh = new System.Windows.Forms.Button();
            this.buttonSetTexture = new System.Windows.Forms.Button();
            this.menuStrip1.SuspendLayout();
            this.groupBoxImage.SuspendLayout();
            this.groupBoxMesh.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericMip)).BeginInit();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(812, 24);
            this.menuStrip1.TabIndex = 0;
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.exportToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Text = global::NBA2K12TEXTUREEDITOR.Properties.Resources.File;
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.openToolStripMenuItem.Text = global::NBA2K12TEXTUREEDITOR.Properties.Resources.Open;
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.saveToolStripMenuItem.Text = global::NBA2K12TEXTUREEDITOR.Properties.Resources.Save;
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.Text = global::NBA2K12TEXTUREEDITOR.Properties.Resources.SaveAs;
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
            // 
            // exportToolStripMenuItem
            // 
            this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            this.exportToolStripMenuItem.Text = global::NBA2K12TEXTUREEDITOR.Properties.Resources.Export;
            this.exportToolStripMenuItem.Click += new System.EventHandler(this.exportToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Text = global::NBA2K12TEXTUREEDITOR.Properties.Resources.About;
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // labelModelType
            // 
            this.labelModelType.Location = new System.Drawing.Point(12, 30);
            this.labelModelType.Name = "labelModelType";
            this.labelModelType.Size = new System.Drawing.Size(300, 15);
            this.labelModelType.TabIndex = 1;
            this.labelModelType.Text = global::NBA2K12TEXTUREEDITOR.Properties.Resources.ModelType;
            // 
            // groupBoxImage
            // 
            this.groupBoxImage.Controls.Add(this.listBoxImages);
            this.groupBoxImage.Controls.Add(this.pictureBox1);
            this.groupBoxImage.Controls.Add(this.labelImgInfo);
            this.groupBoxImage.Controls.Add(this.checkBoxMip);
            this.groupBoxImage.Controls.Add(this.numericMip);
            this.groupBoxImage.Controls.Add(this.buttonExportImg);
            this.groupBoxImage.Controls.Add(this.buttonReplaceImg);
            this.groupBoxImage.Location = new System.Drawing.Point(12, 50);
            this.groupBoxImage.Name = "groupBoxImage";
            this.groupBoxImage.Size = new System.Drawing.Size(520, 520);
            this.groupBoxImage.TabIndex = 2;
            this.groupBoxImage.TabStop = false;
            this.groupBoxImage.Text = "贴图";
            // 
            // listBoxImages
            // 
            this.listBoxImages.IntegralHeight = false;
            this.listBoxImages.Location = new System.Drawing.Point(6, 20);
            this.listBoxImages.Name = "listBoxImages";
            this.listBoxImages.Size = new System.Drawing.Size(150, 490);
            this.listBoxImages.TabIndex = 3;
            this.listBoxImages.SelectedIndexChanged += new System.EventHandler(this.listBoxImages_SelectedIndexChanged);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.Location = new System.Drawing.Point(162, 20);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(350, 350);
            this.pictureBox1.TabIndex = 4;
            // 
            // labelImgInfo
            // 
            this.labelImgInfo.Location = new System.Drawing.Point(162, 380);
            this.labelImgInfo.Name = "labelImgInfo";
            this.labelImgInfo.Size = new System.Drawing.Size(350, 15);
            this.labelImgInfo.TabIndex = 5;
            // 
            // checkBoxMip
            // 
            this.checkBoxMip.Location = new System.Drawing.Point(162, 405);
            this.checkBoxMip.Name = "checkBoxMip";
            this.checkBoxMip.Size = new System.Drawing.Size(130, 20);
            this.checkBoxMip.TabIndex = 6;
            this.checkBoxMip.Text = global::NBA2K12TEXTUREEDITOR.Properties.Resources.MIPMAP;
            this.checkBoxMip.CheckedChanged += new System.EventHandler(this.checkBoxMip_CheckedChanged);
            // 
            // numericMip
            // 
            this.numericMip.Enabled = false;
            this.numericMip.Maximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numericMip.Location = new System.Drawing.Point(300, 404);
            this.numericMip.Name = "numericMip";
            this.numericMip.Size = new System.Drawing.Size(60, 21);
            this.numericMip.TabIndex = 7;
            this.numericMip.ValueChanged += new System.EventHandler(this.numericMip_ValueChanged);
            // 
            // buttonExportImg
            // 
            this.buttonExportImg.Location = new System.Drawing.Point(162, 440);
            this.buttonExportImg.Name = "buttonExportImg";
            this.buttonExportImg.Size = new System.Drawing.Size(80, 25);
            this.buttonExportImg.TabIndex = 8;
            this.buttonExportImg.Text = global::NBA2K12TEXTUREEDITOR.Properties.Resources.Export;
            this.buttonExportImg.Click += new System.EventHandler(this.buttonExportImg_Click);
            // 
            // buttonReplaceImg
            // 
            this.buttonReplaceImg.Location = new System.Drawing.Point(250, 440);
            this.buttonReplaceImg.Name = "buttonReplaceImg";
            this.buttonReplaceImg.Size = new System.Drawing.Size(80, 25);
            this.buttonReplaceImg.TabIndex = 9;
            this.buttonReplaceImg.Text = global::NBA2K12TEXTUREEDITOR.Properties.Resources.Replace;
            this.buttonReplaceImg.Click += new System.EventHandler(this.buttonReplaceImg_Click);
            // 
            // groupBoxMesh
            // 
            this.groupBoxMesh.Controls.Add(this.listBoxMeshes);
            this.groupBoxMesh.Controls.Add(this.labelMeshInfo);
            this.groupBoxMesh.Controls.Add(this.buttonExportMesh);
            this.groupBoxMesh.Controls.Add(this.buttonReplaceMesh);
            this.groupBoxMesh.Controls.Add(this.buttonSetTexture);
            this.groupBoxMesh.Location = new System.Drawing.Point(540, 50);
            this.groupBoxMesh.Name = "groupBoxMesh";
            this.groupBoxMesh.Size = new System.Drawing.Size(260, 520);
            this.groupBoxMesh.TabIndex = 10;
            this.groupBoxMesh.TabStop = false;
            this.groupBoxMesh.Text = "模型";
            // 
            // listBoxMeshes
            // 
            this.listBoxMeshes.IntegralHeight = false;
            this.listBoxMeshes.Location = new System.Drawing.Point(6, 20);
            this.listBoxMeshes.Name = "listBoxMeshes";
            this.listBoxMeshes.Size = new System.Drawing.Size(248, 300);
            this.listBoxMeshes.TabIndex = 11;
            this.listBoxMeshes.SelectedIndexChanged += new System.EventHandler(this.listBoxMeshes_SelectedIndexChanged);
            // 
            // labelMeshInfo
            // 
            this.labelMeshInfo.Location = new System.Drawing.Point(6, 330);
            this.labelMeshInfo.Name = "labelMeshInfo";
            this.labelMeshInfo.Size = new System.Drawing.Size(248, 60);
            this.labelMeshInfo.TabIndex = 12;
            // 
            // buttonExportMesh
            // 
            this.buttonExportMesh.Location = new System.Drawing.Point(6, 400);
            this.buttonExportMesh.Name = "buttonExportMesh";
            this.buttonExportMesh.Size = new System.Drawing.Size(80, 25);
            this.buttonExportMesh.TabIndex = 13;
            this.buttonExportMesh.Text = global::NBA2K12TEXTUREEDITOR.Properties.Resources.Export;
            this.buttonExportMesh.Click += new System.EventHandler(this.buttonExportMesh_Click);
            // 
            // buttonReplaceMesh
            // 
            this.buttonReplaceMesh.Location = new System.Drawing.Point(94, 400);
            this.buttonReplaceMesh.Name = "buttonReplaceMesh";
            this.buttonReplaceMesh.Size = new System.Drawing.Size(80, 25);
            this.buttonReplaceMesh.TabIndex = 14;
            this.buttonReplaceMesh.Text = global::NBA2K12TEXTUREEDITOR.Properties.Resources.Replace;
            this.buttonReplaceMesh.Click += new System.EventHandler(this.buttonReplaceMesh_Click);
            // 
            // buttonSetTexture
            // 
            this.buttonSetTexture.Location = new System.Drawing.Point(6, 440);
            this.buttonSetTexture.Name = "buttonSetTexture";
            this.buttonSetTexture.Size = new System.Drawing.Size(168, 25);
            this.buttonSetTexture.TabIndex = 15;
            this.buttonSetTexture.Text = global::NBA2K12TEXTUREEDITOR.Properties.Resources.SetTexture;
            this.buttonSetTexture.Click += new System.EventHandler(this.buttonSetTexture_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(812, 582);
            this.Controls.Add(this.groupBoxMesh);
            this.Controls.Add(this.groupBoxImage);
            this.Controls.Add(this.labelModelType);
            this.Controls.Add(this.menuStrip1);
            this.KeyPreview = true;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.Text = global::NBA2K12TEXTUREEDITOR.Properties.Resources.FormTitle;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.groupBoxImage.ResumeLayout(false);
            this.groupBoxMesh.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericMip)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.Label labelModelType;
        private System.Windows.Forms.GroupBox groupBoxImage;
        private System.Windows.Forms.ListBox listBoxImages;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label labelImgInfo;
        private System.Windows.Forms.CheckBox checkBoxMip;
        private System.Windows.Forms.NumericUpDown numericMip;
        private System.Windows.Forms.Button buttonExportImg;
        private System.Windows.Forms.Button buttonReplaceImg;
        private System.Windows.Forms.GroupBox groupBoxMesh;
        private System.Windows.Forms.ListBox listBoxMeshes;
        private System.Windows.Forms.Label labelMeshInfo;
        private System.Windows.Forms.Button buttonExportMesh;
        private System.Windows.Forms.Button buttonReplaceMesh;
        private System.Windows.Forms.Button buttonSetTexture;
    }
}
