namespace TeldaLin.Assist.Client.GUI
{
    partial class SubmitReport
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.CheckBox submitCheckBox;
        private System.Windows.Forms.Label policyLabel;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.Button nextButton;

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
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.submitCheckBox = new System.Windows.Forms.CheckBox();
            this.policyLabel = new System.Windows.Forms.Label();
            this.statusLabel = new System.Windows.Forms.Label();
            this.nextButton = new System.Windows.Forms.Button();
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
            // descriptionLabel
            // 
            this.descriptionLabel.Location = new System.Drawing.Point(20, 40);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(460, 40);
            this.descriptionLabel.TabIndex = 1;
            // 
            // submitCheckBox
            // 
            this.submitCheckBox.Location = new System.Drawing.Point(20, 85);
            this.submitCheckBox.Name = "submitCheckBox";
            this.submitCheckBox.Size = new System.Drawing.Size(460, 22);
            this.submitCheckBox.TabIndex = 2;
            // 
            // policyLabel
            // 
            this.policyLabel.Location = new System.Drawing.Point(20, 115);
            this.policyLabel.Name = "policyLabel";
            this.policyLabel.Size = new System.Drawing.Size(460, 150);
            this.policyLabel.TabIndex = 3;
            // 
            // statusLabel
            // 
            this.statusLabel.Location = new System.Drawing.Point(20, 275);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(460, 60);
            this.statusLabel.TabIndex = 4;
            // 
            // nextButton
            // 
            this.nextButton.Location = new System.Drawing.Point(395, 345);
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new System.Drawing.Size(85, 25);
            this.nextButton.TabIndex = 5;
            this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // SubmitReport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.nextButton);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.policyLabel);
            this.Controls.Add(this.submitCheckBox);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.titleLabel);
            this.Name = "SubmitReport";
            this.Size = new System.Drawing.Size(500, 383);
            this.ResumeLayout(false);
        }
    }
}
