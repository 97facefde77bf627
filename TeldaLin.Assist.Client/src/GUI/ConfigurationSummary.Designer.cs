namespace TeldaLin.Assist.Client.GUI
{
    partial class ConfigurationSummary
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Label countsLabel;
        private System.Windows.Forms.LinkLabel detailsLinkLabel;
        private System.Windows.Forms.Label finishLabel;
        private System.Windows.Forms.Button finishButton;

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
            this.titleLabel = new System.Windows.Forms.Label();
            this.countsLabel = new System.Windows.Forms.Label();
            this.detailsLinkLabel = new System.Windows.Forms.LinkLabel();
            this.finishLabel = new System.Windows.Forms.Label();
            this.finishButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.titleLabel.Location = new System.Drawing.Point(20, 10);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(460, 22);
            this.titleLabel.TabIndex = 0;
            // 
            // countsLabel
            // 
            this.countsLabel.Location = new System.Drawing.Point(20, 45);
            this.countsLabel.Name = "countsLabel";
            this.countsLabel.Size = new System.Drawing.Size(460, 70);
            this.countsLabel.TabIndex = 1;
            // 
            // detailsLinkLabel
            // 
            this.detailsLinkLabel.Location = new System.Drawing.Point(20, 120);
            this.detailsLinkLabel.Name = "detailsLinkLabel";
            this.detailsLinkLabel.Size = new System.Drawing.Size(460, 20);
            this.detailsLinkLabel.TabIndex = 2;
            this.detailsLinkLabel.TabStop = true;
            this.detailsLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.detailsLinkLabel_LinkClicked);
            // 
            // finishLabel
            // 
            this.finishLabel.Location = new System.Drawing.Point(20, 320);
            this.finishLabel.Name = "finishLabel";
            this.finishLabel.Size = new System.Drawing.Size(300, 20);
            this.finishLabel.TabIndex = 3;
            // 
            // finishButton
            // 
            this.finishButton.Location = new System.Drawing.Point(395, 345);
            this.finishButton.Name = "finishButton";
            this.finishButton.Size = new System.Drawing.Size(85, 25);
            this.finishButton.TabIndex = 4;
            this.finishButton.Click += new System.EventHandler(this.finishButton_Click);
            // 
            // ConfigurationSummary
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.finishButton);
            this.Controls.Add(this.finishLabel);
            this.Controls.Add(this.detailsLinkLabel);
            this.Controls.Add(this.countsLabel);
            this.Controls.Add(this.titleLabel);
            this.Name = "ConfigurationSummary";
            this.Size = new System.Drawing.Size(500, 383);
            this.ResumeLayout(false);
        }
    }
}
