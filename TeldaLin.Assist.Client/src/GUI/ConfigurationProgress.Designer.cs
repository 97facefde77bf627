namespace TeldaLin.Assist.Client.GUI
{
    partial class ConfigurationProgress
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.ListView stepsListView;
        private System.Windows.Forms.ColumnHeader stepColumnHeader;
        private System.Windows.Forms.ColumnHeader statusColumnHeader;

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
            this.stepsListView = new System.Windows.Forms.ListView();
            this.stepColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.statusColumnHeader = new System.Windows.Forms.ColumnHeader();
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
            // stepsListView
            // 
            this.stepsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.stepColumnHeader,
            this.statusColumnHeader});
            this.stepsListView.FullRowSelect = true;
            this.stepsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.stepsListView.Location = new System.Drawing.Point(20, 40);
            this.stepsListView.MultiSelect = false;
            this.stepsListView.Name = "stepsListView";
            this.stepsListView.Size = new System.Drawing.Size(460, 330);
            this.stepsListView.TabIndex = 1;
            this.stepsListView.UseCompatibleStateImageBehavior = false;
            this.stepsListView.View = System.Windows.Forms.View.Details;
            // 
            // stepColumnHeader
            // 
            this.stepColumnHeader.Width = 320;
            // 
            // statusColumnHeader
            // 
            this.statusColumnHeader.Width = 130;
            // 
            // ConfigurationProgress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.stepsListView);
            this.Controls.Add(this.titleLabel);
            this.Name = "ConfigurationProgress";
            this.Size = new System.Drawing.Size(500, 383);
            this.ResumeLayout(false);
        }
    }
}
