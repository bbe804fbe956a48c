using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenneBex
{
    /// <summary>
    /// Popup for a newly arrived news item; a click opens its page and closes the popup.
    /// </summary>
    public partial class NotiForm : Form
    {
        private string link;

        public NotiForm(string title, string create_at, string link)
        {
            InitializeComponent();
            this.link = link;
            titleLB.Text = title;
            timeLB.Text = create_at;
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            this.Location = new Point(area.Right - this.Width, area.Bottom - this.Height);
        }

        private void NotiForm_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(link);
            this.Close();
        }
    }
}
