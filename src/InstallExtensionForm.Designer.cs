namespace RenneBex
{
    public partial class InstallExtensionForm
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
            this.folderTB = new System.Windows.Forms.TextBox();
            this.selectBT = new System.Windows.Forms.Button();
            this.installBT = new System.Windows.Forms.Button();
            this.statusLB = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // folderTB
            // 
            this.folderTB.Location = new System.Drawing.Point(12, 15);
            this.folderTB.Name = "folderTB";
            this.folderTB.Size = new System.Drawing.Size(300, 20);
            this.folderTB.TabIndex = 0;
            // 
            // selectBT
            // 
            this.selectBT.Location = new System.Drawing.Point(318, 13);
            this.selectBT.Name = "selectBT";
            this.selectBT.Size = new System.Drawing.Size(70, 24);
            this.selectBT.TabIndex = 1;
            this.selectBT.Text = "Chọn";
            this.selectBT.UseVisualStyleBackColor = true;
            this.selectBT.Click += new System.EventHandler(this.selectBT_Click);
            // 
            // installBT
            // 
            this.installBT.Location = new System.Drawing.Point(12, 45);
            this.installBT.Name = "installBT";
            this.installBT.Size = new System.Drawing.Size(376, 30);
            this.installBT.TabIndex = 2;
            this.installBT.Text = "Cài plugin";
            this.installBT.UseVisualStyleBackColor = true;
            this.installBT.Click += new System.EventHandler(this.installBT_Click);
            // 
            // statusLB
            // 
            this.statusLB.Location = new System.Drawing.Point(12, 85);
            this.statusLB.Name = "statusLB";
            this.statusLB.Size = new System.Drawing.Size(376, 40);
            this.statusLB.TabIndex = 3;
            // 
            // InstallExtensionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 135);
            this.Controls.Add(this.statusLB);
            this.Controls.Add(this.installBT);
            this.Controls.Add(this.selectBT);
            this.Controls.Add(this.folderTB);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "InstallExtensionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Cài plugin cho AmiBroker";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox folderTB;
        private System.Windows.Forms.Button selectBT;
        private System.Windows.Forms.Button installBT;
        private System.Windows.Forms.Label statusLB;
    }
}
