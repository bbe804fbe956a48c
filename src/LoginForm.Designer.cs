namespace RenneBex
{
    public partial class LoginForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.emailTB = new System.Windows.Forms.TextBox();
            this.passwordTB = new System.Windows.Forms.TextBox();
            this.loginBT = new System.Windows.Forms.Button();
            this.closeBT = new System.Windows.Forms.Button();
            this.messageLB = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // emailTB
            // 
            this.emailTB.Font = new System.Drawing.Font("Segoe UI Light", 14F);
            this.emailTB.Location = new System.Drawing.Point(60, 150);
            this.emailTB.Name = "emailTB";
            this.emailTB.Size = new System.Drawing.Size(260, 32);
            this.emailTB.TabIndex = 0;
            // 
            // passwordTB
            // 
            this.passwordTB.Font = new System.Drawing.Font("Segoe UI Light", 14F);
            this.passwordTB.Location = new System.Drawing.Point(60, 200);
            this.passwordTB.Name = "passwordTB";
            this.passwordTB.PasswordChar = '*';
            this.passwordTB.Size = new System.Drawing.Size(260, 32);
            this.passwordTB.TabIndex = 1;
            // 
            // loginBT
            // 
            this.loginBT.BackColor = System.Drawing.Color.FromArgb(37, 127, 69);
            this.loginBT.BackgroundImage = global::RenneBex.Properties.Resources.dangnhap;
            this.loginBT.FlatAppearance.BorderSize = 0;
            this.loginBT.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.loginBT.Font = new System.Drawing.Font("Segoe UI Semibold", 12F);
            this.loginBT.ForeColor = System.Drawing.Color.White;
            this.loginBT.Location = new System.Drawing.Point(60, 260);
            this.loginBT.Name = "loginBT";
            this.loginBT.Size = new System.Drawing.Size(260, 45);
            this.loginBT.TabIndex = 2;
            this.loginBT.Text = "Đăng nhập";
            this.loginBT.UseVisualStyleBackColor = false;
            this.loginBT.Click += new System.EventHandler(this.loginBT_Click);
            // 
            // closeBT
            // 
            this.closeBT.BackColor = System.Drawing.Color.Transparent;
            this.closeBT.BackgroundImage = global::RenneBex.Properties.Resources.close_small;
            this.closeBT.FlatAppearance.BorderSize = 0;
            this.closeBT.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.closeBT.ForeColor = System.Drawing.Color.White;
            this.closeBT.Location = new System.Drawing.Point(340, 0);
            this.closeBT.Name = "closeBT";
            this.closeBT.Size = new System.Drawing.Size(40, 40);
            this.closeBT.TabIndex = 3;
            this.closeBT.Text = "X";
            this.closeBT.UseVisualStyleBackColor = false;
            this.closeBT.Click += new System.EventHandler(this.closeBT_Click);
            // 
            // messageLB
            // 
            this.messageLB.BackColor = System.Drawing.Color.Transparent;
            this.messageLB.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.messageLB.ForeColor = System.Drawing.Color.Yellow;
            this.messageLB.Location = new System.Drawing.Point(20, 320);
            this.messageLB.Name = "messageLB";
            this.messageLB.Size = new System.Drawing.Size(340, 60);
            this.messageLB.TabIndex = 4;
            this.messageLB.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // LoginForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(19, 81, 41);
            this.BackgroundImage = global::RenneBex.Properties.Resources.design_login;
            this.ClientSize = new System.Drawing.Size(380, 400);
            this.Controls.Add(this.messageLB);
            this.Controls.Add(this.closeBT);
            this.Controls.Add(this.loginBT);
            this.Controls.Add(this.passwordTB);
            this.Controls.Add(this.emailTB);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "LoginForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RenneBex";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox emailTB;
        private System.Windows.Forms.TextBox passwordTB;
        private System.Windows.Forms.Button loginBT;
        private System.Windows.Forms.Button closeBT;
        private System.Windows.Forms.Label messageLB;
    }
}
