namespace TeldaLin.Assist.Client.GUI
{
    partial class LoadingScreen
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label waitingLabel;
        private System.Windows.Forms.ProgressBar loadingProgressBar;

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
            this.waitingLabel = new System.Windows.Forms.Label();
            this.loadingProgressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // waitingLabel
            // 
            this.waitingLabel.Location = new System.Drawing.Point(20, 150);
            this.waitingLabel.Name = "waitingLabel";
            this.waitingLabel.Size = new System.Drawing.Size(460, 20);
            this.waitingLabel.TabIndex = 0;
            this.waitingLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // loadingProgressBar
            // 
            this.loadingProgressBar.Location = new System.Drawing.Point(100, 180);
            this.loadingProgressBar.Name = "loadingProgressBar";
            this.loadingProgressBar.Size = new System.Drawing.Size(300, 18);
            this.loadingProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.loadingProgressBar.TabIndex = 1;
            // 
            // LoadingScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.loadingProgressBar);
            this.Controls.Add(this.waitingLabel);
            this.Name = "LoadingScreen";
            this.Size = new System.Drawing.Size(500, 383);
            this.ResumeLayout(false);
        }
    }
}
