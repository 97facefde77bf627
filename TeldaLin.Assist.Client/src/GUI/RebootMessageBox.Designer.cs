namespace TeldaLin.Assist.Client.GUI
{
    partial class RebootMessageBox
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label messageLabel;
        private System.Windows.Forms.Button rebootNowButton;
        private System.Windows.Forms.Button rebootLaterButton;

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
            this.messageLabel = new System.Windows.Forms.Label();
            this.rebootNowButton = new System.Windows.Forms.Button();
            this.rebootLaterButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Location = new System.Drawing.Point(15, 15);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(350, 60);
            this.messageLabel.TabIndex = 0;
            // 
            // rebootNowButton
            // 
            this.rebootNowButton.Location = new System.Drawing.Point(160, 85);
            this.rebootNowButton.Name = "rebootNowButton";
            this.rebootNowButton.Size = new System.Drawing.Size(100, 25);
            this.rebootNowButton.TabIndex = 1;
            this.rebootNowButton.Click += new System.EventHandler(this.rebootNowButton_Click);
            // 
            // rebootLaterButton
            // 
            this.rebootLaterButton.Location = new System.Drawing.Point(265, 85);
            this.rebootLaterButton.Name = "rebootLaterButton";
            this.rebootLaterButton.Size = new System.Drawing.Size(100, 25);
            this.rebootLaterButton.TabIndex = 2;
            this.rebootLaterButton.Click += new System.EventHandler(this.rebootLaterButton_Click);
            // 
            // RebootMessageBox
            // 
            this.AcceptButton = this.rebootLaterButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(380, 125);
            this.Controls.Add(this.rebootLaterButton);
            this.Controls.Add(this.rebootNowButton);
            this.Controls.Add(this.messageLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RebootMessageBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
    }
}
