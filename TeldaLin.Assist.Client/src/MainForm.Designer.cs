namespace TeldaLin.Assist.Client
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.PictureBox bannerPictureBox;
        private System.Windows.Forms.Panel ctrlContainer;
        private System.Windows.Forms.PictureBox galbemexLogoPictureBox;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.bannerPictureBox = new System.Windows.Forms.PictureBox();
            this.ctrlContainer = new System.Windows.Forms.Panel();
            this.galbemexLogoPictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.bannerPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.galbemexLogoPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // bannerPictureBox
            // 
            this.bannerPictureBox.BackColor = System.Drawing.Color.White;
            this.bannerPictureBox.Location = new System.Drawing.Point(0, 0);
            this.bannerPictureBox.Name = "bannerPictureBox";
            this.bannerPictureBox.Size = new System.Drawing.Size(500, 85);
            this.bannerPictureBox.TabIndex = 0;
            this.bannerPictureBox.TabStop = false;
            this.bannerPictureBox.Visible = false;
            // 
            // ctrlContainer
            // 
            this.ctrlContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ctrlContainer.Location = new System.Drawing.Point(0, 91);
            this.ctrlContainer.Name = "ctrlContainer";
            this.ctrlContainer.Size = new System.Drawing.Size(500, 383);
            this.ctrlContainer.TabIndex = 1;
            this.ctrlContainer.Visible = false;
            // 
            // galbemexLogoPictureBox
            // 
            this.galbemexLogoPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.galbemexLogoPictureBox.Image = global::TeldaLin.Assist.Client.Properties.Resources.Galbemex_Logo_Red;
            this.galbemexLogoPictureBox.Location = new System.Drawing.Point(10, 454);
            this.galbemexLogoPictureBox.Name = "galbemexLogoPictureBox";
            this.galbemexLogoPictureBox.Size = new System.Drawing.Size(81, 16);
            this.galbemexLogoPictureBox.TabIndex = 2;
            this.galbemexLogoPictureBox.TabStop = false;
            this.galbemexLogoPictureBox.Tag = "Not visible according to TFS44497.";
            this.galbemexLogoPictureBox.Visible = false;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(496, 481);
            this.Controls.Add(this.galbemexLogoPictureBox);
            this.Controls.Add(this.ctrlContainer);
            this.Controls.Add(this.bannerPictureBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ValneRa";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.bannerPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.galbemexLogoPictureBox)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
