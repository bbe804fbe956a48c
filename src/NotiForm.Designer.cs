namespace RenneBex
{
    public partial class NotiForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.titleLB = new System.Windows.Forms.Label();
            this.timeLB = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // titleLB
            // 
            this.titleLB.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.titleLB.ForeColor = System.Drawing.Color.White;
            this.titleLB.Location = new System.Drawing.Point(10, 10);
            this.titleLB.Name = "titleLB";
            this.titleLB.Size = new System.Drawing.Size(300, 55);
            this.titleLB.TabIndex = 0;
            this.titleLB.Click += new System.EventHandler(this.NotiForm_Click);
            // 
            // timeLB
            // 
            this.timeLB.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.timeLB.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.timeLB.Location = new System.Drawing.Point(10, 70);
            this.timeLB.Name = "timeLB";
            this.timeLB.Size = new System.Drawing.Size(300, 20);
            this.timeLB.TabIndex = 1;
            this.timeLB.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.timeLB.Click += new System.EventHandler(this.NotiForm_Click);
            // 
            // NotiForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(19, 81, 41);
            this.ClientSize = new System.Drawing.Size(320, 100);
            this.Controls.Add(this.timeLB);
            this.Controls.Add(this.titleLB);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "NotiForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Tin mới";
            this.TopMost = true;
            this.Click += new System.EventHandler(this.NotiForm_Click);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label titleLB;
        private System.Windows.Forms.Label timeLB;
    }
}
