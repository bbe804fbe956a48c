/*
 * Lets the user pick a program folder, prefilled from a running process named Broker, and
 * downloads plugin.dll from the configured portal into its Plugins subfolder as RenneBex.dll,
 * reporting the result or the logged failure in the status label.
 */
using RenneBex.io;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace RenneBex
{
    /// <summary>
    /// Installs the AmiBroker plugin into the Plugins folder of the chosen AmiBroker folder.
    /// </summary>
    public partial class InstallExtensionForm : Form
    {
        public InstallExtensionForm()
        {
            InitializeComponent();
            // A running AmiBroker gives its folder, as WriteAmiData finds it.
            Process[] processes = Process.GetProcessesByName("Broker");
            if (processes.Length > 0)
            {
                // Of several matching processes only the first is used; with none the box stays
                // empty.
                folderTB.Text = Path.GetDirectoryName(processes[0].MainModule.FileName);
            }
        }

        private void selectBT_Click(object sender, EventArgs e)
        {
            using (var result = new FolderBrowserDialog())
            {
                if (result.ShowDialog() == DialogResult.OK)
                {
                    folderTB.Text = result.SelectedPath;
                }
            }
        }

        private void installBT_Click(object sender, EventArgs e)
        {
            // Whitespace-only text counts as empty.
            if (folderTB.Text.Trim() == "")
            {
                statusLB.Text = "Hãy chọn thư mục AmiBroker trước.";
                return;
            }
            try
            {
                // The setting is joined to plugin.dll without a separator, so it must end in one.
                FeedTransfer.GetFile(Properties.Settings.Default.portal + "plugin.dll", Path.Combine(folderTB.Text.Trim(), "Plugins", "RenneBex.dll"));
                statusLB.Text = "Đã cài plugin. Hãy khởi động lại AmiBroker.";
            }
            catch (Exception ex)
            {
                // Logged with the untrimmed folder text.
                FeedLog.Error("plugin.install.failed", ex, "folder=" + folderTB.Text);
                statusLB.Text = "Không cài được plugin: " + ex.Message;
            }
        }
    }
}
