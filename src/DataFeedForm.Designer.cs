namespace RenneBex
{
    public partial class DataFeedForm
    {
        private static readonly object FeedLifecycleGate = new object();

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataFeedForm));
            this.startButton = new System.Windows.Forms.Button();
            this.folderPathTextBox = new System.Windows.Forms.TextBox();
            this.cbLabel = new System.Windows.Forms.Label();
            this.askBT = new System.Windows.Forms.Button();
            this.chatBT = new System.Windows.Forms.Button();
            this.CloseBT = new System.Windows.Forms.Button();
            this.amiBt = new System.Windows.Forms.Button();
            this.pluginBT = new System.Windows.Forms.Button();
            this.logoutBt = new System.Windows.Forms.Button();
            this.minimizeBT = new System.Windows.Forms.Button();
            this.selectBT = new System.Windows.Forms.Button();
            this.versionLB1 = new System.Windows.Forms.Label();
            this.statusLB = new System.Windows.Forms.Label();
            this.newsPanel = new System.Windows.Forms.Panel();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.sttIntradayLb = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.vipTB = new System.Windows.Forms.Label();
            this.nameTB = new System.Windows.Forms.Label();
            this.versionLB = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // startButton
            // 
            this.startButton.BackColor = System.Drawing.Color.FromArgb(37, 127, 69);
            this.startButton.BackgroundImage = global::RenneBex.Properties.Resources.design_mainform_startBT;
            this.startButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.startButton.FlatAppearance.BorderSize = 0;
            this.startButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.startButton.ForeColor = System.Drawing.Color.Green;
            this.startButton.Location = new System.Drawing.Point(0, 460);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(375, 100);
            this.startButton.TabIndex = 2;
            this.startButton.UseVisualStyleBackColor = false;
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            this.startButton.MouseLeave += new System.EventHandler(this.startButton_MouseLeave);
            this.startButton.MouseHover += new System.EventHandler(this.startButton_MouseHover);
            // 
            // folderPathTextBox
            // 
            this.folderPathTextBox.BackColor = System.Drawing.Color.FromArgb(19, 81, 41);
            this.folderPathTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.folderPathTextBox.Enabled = false;
            this.folderPathTextBox.Font = new System.Drawing.Font("Segoe UI Light", 16F);
            this.folderPathTextBox.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.folderPathTextBox.Location = new System.Drawing.Point(48, 287);
            this.folderPathTextBox.Name = "folderPathTextBox";
            this.folderPathTextBox.Size = new System.Drawing.Size(208, 29);
            this.folderPathTextBox.TabIndex = 3;
            this.folderPathTextBox.Text = "C:\\ami";
            this.folderPathTextBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DataFeedForm_MouseDown);
            this.folderPathTextBox.MouseEnter += new System.EventHandler(this.folderPathTextBox_MouseHover);
            this.folderPathTextBox.MouseHover += new System.EventHandler(this.folderPathTextBox_MouseHover);
            // 
            // cbLabel
            // 
            this.cbLabel.AutoSize = true;
            this.cbLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbLabel.Location = new System.Drawing.Point(12, 136);
            this.cbLabel.Name = "cbLabel";
            this.cbLabel.Size = new System.Drawing.Size(0, 13);
            this.cbLabel.TabIndex = 4;
            // 
            // askBT
            // 
            this.askBT.BackColor = System.Drawing.Color.Transparent;
            this.askBT.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("askBT.BackgroundImage")));
            this.askBT.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.askBT.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(19, 81, 41);
            this.askBT.FlatAppearance.BorderSize = 0;
            this.askBT.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.askBT.Location = new System.Drawing.Point(44, 0);
            this.askBT.Name = "askBT";
            this.askBT.Size = new System.Drawing.Size(40, 40);
            this.askBT.TabIndex = 5;
            this.toolTip1.SetToolTip(this.askBT, "Hướng dẫn 1.1.3");
            this.askBT.UseVisualStyleBackColor = false;
            this.askBT.Click += new System.EventHandler(this.askBT_Click);
            // 
            // chatBT
            // 
            this.chatBT.BackColor = System.Drawing.Color.Transparent;
            this.chatBT.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("chatBT.BackgroundImage")));
            this.chatBT.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.chatBT.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(19, 81, 41);
            this.chatBT.FlatAppearance.BorderSize = 0;
            this.chatBT.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chatBT.Location = new System.Drawing.Point(1, 0);
            this.chatBT.Name = "chatBT";
            this.chatBT.Size = new System.Drawing.Size(40, 40);
            this.chatBT.TabIndex = 6;
            this.toolTip1.SetToolTip(this.chatBT, "Hỏi đáp");
            this.chatBT.UseVisualStyleBackColor = false;
            this.chatBT.Click += new System.EventHandler(this.chatBT_Click);
            // 
            // CloseBT
            // 
            this.CloseBT.BackColor = System.Drawing.Color.Transparent;
            this.CloseBT.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("CloseBT.BackgroundImage")));
            this.CloseBT.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.CloseBT.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(19, 81, 41);
            this.CloseBT.FlatAppearance.BorderSize = 0;
            this.CloseBT.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.CloseBT.Location = new System.Drawing.Point(709, 0);
            this.CloseBT.Name = "CloseBT";
            this.CloseBT.Size = new System.Drawing.Size(40, 40);
            this.CloseBT.TabIndex = 7;
            this.toolTip1.SetToolTip(this.CloseBT, "Đóng");
            this.CloseBT.UseVisualStyleBackColor = false;
            this.CloseBT.Click += new System.EventHandler(this.CloseBT_Click);
            // 
            // amiBt
            // 
            this.amiBt.BackColor = System.Drawing.Color.Transparent;
            this.amiBt.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("amiBt.BackgroundImage")));
            this.amiBt.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.amiBt.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(19, 81, 41);
            this.amiBt.FlatAppearance.BorderSize = 0;
            this.amiBt.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.amiBt.Location = new System.Drawing.Point(135, 0);
            this.amiBt.Name = "amiBt";
            this.amiBt.Size = new System.Drawing.Size(40, 40);
            this.amiBt.TabIndex = 13;
            this.toolTip1.SetToolTip(this.amiBt, "Tải về AmiBroker");
            this.amiBt.UseVisualStyleBackColor = false;
            this.amiBt.Click += new System.EventHandler(this.amiBt_Click);
            // 
            // pluginBT
            // 
            this.pluginBT.BackColor = System.Drawing.Color.Transparent;
            this.pluginBT.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pluginBT.BackgroundImage")));
            this.pluginBT.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pluginBT.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(19, 81, 41);
            this.pluginBT.FlatAppearance.BorderSize = 0;
            this.pluginBT.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.pluginBT.Location = new System.Drawing.Point(87, 0);
            this.pluginBT.Name = "pluginBT";
            this.pluginBT.Size = new System.Drawing.Size(40, 40);
            this.pluginBT.TabIndex = 12;
            this.toolTip1.SetToolTip(this.pluginBT, "Cài plugin cho AmiBroker");
            this.pluginBT.UseVisualStyleBackColor = false;
            this.pluginBT.Click += new System.EventHandler(this.pluginBT_Click);
            // 
            // logoutBt
            // 
            this.logoutBt.BackColor = System.Drawing.Color.Transparent;
            this.logoutBt.BackgroundImage = global::RenneBex.Properties.Resources.logout;
            this.logoutBt.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.logoutBt.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(19, 81, 41);
            this.logoutBt.FlatAppearance.BorderSize = 0;
            this.logoutBt.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.logoutBt.Location = new System.Drawing.Point(629, 0);
            this.logoutBt.Name = "logoutBt";
            this.logoutBt.Size = new System.Drawing.Size(40, 40);
            this.logoutBt.TabIndex = 11;
            this.toolTip1.SetToolTip(this.logoutBt, "Đăng xuất");
            this.logoutBt.UseVisualStyleBackColor = false;
            this.logoutBt.Click += new System.EventHandler(this.logoutBt_Click);
            // 
            // minimizeBT
            // 
            this.minimizeBT.BackColor = System.Drawing.Color.Transparent;
            this.minimizeBT.BackgroundImage = global::RenneBex.Properties.Resources.minimized;
            this.minimizeBT.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.minimizeBT.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(19, 81, 41);
            this.minimizeBT.FlatAppearance.BorderSize = 0;
            this.minimizeBT.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.minimizeBT.Location = new System.Drawing.Point(669, 0);
            this.minimizeBT.Name = "minimizeBT";
            this.minimizeBT.Size = new System.Drawing.Size(40, 40);
            this.minimizeBT.TabIndex = 10;
            this.toolTip1.SetToolTip(this.minimizeBT, "Ẩn");
            this.minimizeBT.UseVisualStyleBackColor = false;
            this.minimizeBT.Click += new System.EventHandler(this.minimizeBT_Click);
            // 
            // selectBT
            // 
            this.selectBT.BackColor = System.Drawing.Color.FromArgb(19, 81, 41);
            this.selectBT.BackgroundImage = global::RenneBex.Properties.Resources.choosebutton;
            this.selectBT.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.selectBT.FlatAppearance.BorderSize = 0;
            this.selectBT.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.selectBT.Font = new System.Drawing.Font("Segoe UI Light", 14F);
            this.selectBT.ForeColor = System.Drawing.Color.White;
            this.selectBT.Location = new System.Drawing.Point(258, 278);
            this.selectBT.Name = "selectBT";
            this.selectBT.Size = new System.Drawing.Size(106, 51);
            this.selectBT.TabIndex = 10;
            this.selectBT.Text = "Chọn";
            this.selectBT.UseVisualStyleBackColor = false;
            this.selectBT.Click += new System.EventHandler(this.selectBT_Click);
            // 
            // versionLB1
            // 
            this.versionLB1.AutoSize = true;
            this.versionLB1.BackColor = System.Drawing.Color.FromArgb(39, 133, 54);
            this.versionLB1.Font = new System.Drawing.Font("Segoe UI Semibold", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.versionLB1.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
            this.versionLB1.Location = new System.Drawing.Point(112, 630);
            this.versionLB1.Name = "versionLB1";
            this.versionLB1.Size = new System.Drawing.Size(152, 21);
            this.versionLB1.TabIndex = 11;
            this.versionLB1.Text = "marketfeed.example";
            this.versionLB1.Click += new System.EventHandler(this.versionLB1_Click);
            this.versionLB1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DataFeedForm_MouseDown);
            // 
            // statusLB
            // 
            this.statusLB.AutoSize = true;
            this.statusLB.BackColor = System.Drawing.Color.Transparent;
            this.statusLB.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.statusLB.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
            this.statusLB.Location = new System.Drawing.Point(42, 335);
            this.statusLB.Name = "statusLB";
            this.statusLB.Size = new System.Drawing.Size(14, 12);
            this.statusLB.TabIndex = 12;
            this.statusLB.Text = "...";
            // 
            // newsPanel
            // 
            this.newsPanel.AutoScroll = true;
            this.newsPanel.BackColor = System.Drawing.Color.Transparent;
            this.newsPanel.Location = new System.Drawing.Point(396, 71);
            this.newsPanel.Name = "newsPanel";
            this.newsPanel.Size = new System.Drawing.Size(350, 580);
            this.newsPanel.TabIndex = 14;
            // 
            // notifyIcon
            // 
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "WELRERIX Live Data";
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseDoubleClick);
            this.notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseDoubleClick);
            // 
            // sttIntradayLb
            // 
            this.sttIntradayLb.AutoSize = true;
            this.sttIntradayLb.BackColor = System.Drawing.Color.Transparent;
            this.sttIntradayLb.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.sttIntradayLb.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
            this.sttIntradayLb.Location = new System.Drawing.Point(42, 350);
            this.sttIntradayLb.Name = "sttIntradayLb";
            this.sttIntradayLb.Size = new System.Drawing.Size(14, 12);
            this.sttIntradayLb.TabIndex = 15;
            this.sttIntradayLb.Text = "...";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Font = new System.Drawing.Font("Segoe UI Semibold", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = System.Drawing.Color.Yellow;
            this.label3.Location = new System.Drawing.Point(124, 222);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(169, 21);
            this.label3.TabIndex = 17;
            this.label3.Text = "CLICK GIA HẠN NGAY";
            this.label3.Click += new System.EventHandler(this.label3_Click);
            // 
            // vipTB
            // 
            this.vipTB.AutoSize = true;
            this.vipTB.BackColor = System.Drawing.Color.Transparent;
            this.vipTB.Font = new System.Drawing.Font("Segoe UI Semibold", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vipTB.ForeColor = System.Drawing.Color.Yellow;
            this.vipTB.Location = new System.Drawing.Point(124, 198);
            this.vipTB.Name = "vipTB";
            this.vipTB.Size = new System.Drawing.Size(190, 21);
            this.vipTB.TabIndex = 18;
            this.vipTB.Text = "Bạn là VIP tới: 12/12/2019";
            this.vipTB.Click += new System.EventHandler(this.vipTB_Click);
            // 
            // nameTB
            // 
            this.nameTB.AutoSize = true;
            this.nameTB.BackColor = System.Drawing.Color.Transparent;
            this.nameTB.Font = new System.Drawing.Font("Segoe UI Semibold", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.nameTB.ForeColor = System.Drawing.Color.White;
            this.nameTB.Location = new System.Drawing.Point(122, 163);
            this.nameTB.Name = "nameTB";
            this.nameTB.Size = new System.Drawing.Size(170, 32);
            this.nameTB.TabIndex = 19;
            this.nameTB.Text = "Nguyễn Văn A";
            // 
            // versionLB
            // 
            this.versionLB.AutoSize = true;
            this.versionLB.BackColor = System.Drawing.Color.FromArgb(39, 133, 54);
            this.versionLB.Font = new System.Drawing.Font("Segoe UI Semibold", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.versionLB.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
            this.versionLB.Location = new System.Drawing.Point(706, 646);
            this.versionLB.Name = "versionLB";
            this.versionLB.Size = new System.Drawing.Size(44, 13);
            this.versionLB.TabIndex = 20;
            this.versionLB.Text = "v1.9902";
            // 
            // DataFeedForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::RenneBex.Properties.Resources.design_mainform_background2;
            this.ClientSize = new System.Drawing.Size(750, 660);
            this.Controls.Add(this.versionLB);
            this.Controls.Add(this.nameTB);
            this.Controls.Add(this.vipTB);
            this.Controls.Add(this.amiBt);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.pluginBT);
            this.Controls.Add(this.askBT);
            this.Controls.Add(this.logoutBt);
            this.Controls.Add(this.chatBT);
            this.Controls.Add(this.minimizeBT);
            this.Controls.Add(this.sttIntradayLb);
            this.Controls.Add(this.newsPanel);
            this.Controls.Add(this.CloseBT);
            this.Controls.Add(this.statusLB);
            this.Controls.Add(this.versionLB1);
            this.Controls.Add(this.selectBT);
            this.Controls.Add(this.startButton);
            this.Controls.Add(this.cbLabel);
            this.Controls.Add(this.folderPathTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(750, 660);
            this.MinimumSize = new System.Drawing.Size(750, 660);
            this.Name = "DataFeedForm";
            this.Text = "RenneBex";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DataFeedForm_FormClosed);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DataFeedForm_MouseDown);
            this.Resize += new System.EventHandler(this.DataFeedForm_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
