namespace TeldaLin.Assist.Client.GUI
{
    partial class ConfigurationResults
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.TextBox resultsTextBox;
        private System.Windows.Forms.LinkLabel overviewLinkLabel;
        private System.Windows.Forms.Button saveButton;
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
            this.resultsTextBox = new System.Windows.Forms.TextBox();
            this.overviewLinkLabel = new System.Windows.Forms.LinkLabel();
            this.saveButton = new System.Windows.Forms.Button();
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
            // resultsTextBox
            // 
            this.resultsTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.resultsTextBox.Location = new System.Drawing.Point(20, 40);
            this.resultsTextBox.Multiline = true;
            this.resultsTextBox.Name = "resultsTextBox";
            this.resultsTextBox.ReadOnly = true;
            this.resultsTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.resultsTextBox.Size = new System.Drawing.Size(460, 295);
            this.resultsTextBox.TabIndex = 1;
            this.resultsTextBox.WordWrap = false;
            // 
            // overviewLinkLabel
            // 
            this.overviewLinkLabel.Location = new System.Drawing.Point(20, 350);
            this.overviewLinkLabel.Name = "overviewLinkLabel";
            this.overviewLinkLabel.Size = new System.Drawing.Size(190, 20);
            this.overviewLinkLabel.TabIndex = 2;
            this.overviewLinkLabel.TabStop = true;
            this.overviewLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.overviewLinkLabel_LinkClicked);
            // 
            // saveButton
            // 
            this.saveButton.Location = new System.Drawing.Point(300, 345);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(85, 25);
            this.saveButton.TabIndex = 3;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // finishButton
            // 
            this.finishButton.Location = new System.Drawing.Point(395, 345);
            this.finishButton.Name = "finishButton";
            this.finishButton.Size = new System.Drawing.Size(85, 25);
            this.finishButton.TabIndex = 4;
            this.finishButton.Click += new System.EventHandler(this.finishButton_Click);
            // 
            // ConfigurationResults
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.finishButton);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.overviewLinkLabel);
            this.Controls.Add(this.resultsTextBox);
            this.Controls.Add(this.titleLabel);
            this.Name = "ConfigurationResults";
            this.Size = new System.Drawing.Size(500, 383);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
