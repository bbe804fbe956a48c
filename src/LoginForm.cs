/*
 * Sign-in window that pre-fills the saved email and password and sends them with the version to
 * the portal's login page. A three-part reply with a numeric middle part saves the credentials and
 * opens a new DataFeedForm while this form hides itself. Any other reply is shown as-is in
 * messageLB. backToParentForm returns to sign-in: it hides every open DataFeedForm and shows this
 * form with the given message.
 */
using RenneBex.io;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace RenneBex
{
    public partial class LoginForm : Form
    {
        /// <summary>
        /// The version sent to the portal as v= and handed to the feed window.
        /// </summary>
        public static string version = "1.9902";

        public LoginForm()
        {
            InitializeComponent();
            emailTB.Text = Properties.Settings.Default.username;
            passwordTB.Text = Properties.Settings.Default.password;
        }

        private void loginBT_Click(object sender, EventArgs e)
        {
            // Only the email is trimmed for this check, so a password made only of spaces passes
            // and is sent as typed.
            if (emailTB.Text.Trim() == "" || passwordTB.Text == "")
            {
                messageLB.Text = "Vui lòng nhập email và mật khẩu";
                return;
            }
            try
            {
                // A success is "name|expiredDate|checksum"; any other reply is the portal's refusal.
                string reply = FeedTransfer.GetText(Properties.Settings.Default.portal + "login.php?email=" + Uri.EscapeDataString(emailTB.Text.Trim())
                    + "&password=" + Uri.EscapeDataString(passwordTB.Text) + "&v=" + version);
                string[] parts = reply.Split('|');
                long expiredDate;
                // The reply must split into exactly three parts with a middle part that parses as
                // a long. For example "Ann|1893456000|abc" passes, while a refusal without two
                // bars goes to messageLB.
                if (parts.Length != 3 || !long.TryParse(parts[1], out expiredDate))
                {
                    messageLB.Text = reply;
                    return;
                }
                // Credentials are stored only after a well-formed reply, so a refused login keeps
                // the previously saved values.
                Properties.Settings.Default.username = emailTB.Text.Trim();
                Properties.Settings.Default.password = passwordTB.Text;
                Properties.Settings.Default.Save();
                DataFeedForm dataFeedForm = new DataFeedForm(parts[0], this, expiredDate, parts[2], version);
                messageLB.Text = "";
                // The form is hidden, not closed, because the feed window is given this form and
                // returns through backToParentForm.
                this.Hide();
                dataFeedForm.Show();
            }
            catch (IOException ex)
            {
                // Only IOException is caught here; any other exception from the request leaves the
                // click handler.
                messageLB.Text = "Không kết nối được máy chủ: " + ex.Message;
            }
        }

        /// <summary>
        /// Hides the feed window and shows the sign-in form again with the message (empty on a
        /// plain logout).
        /// </summary>
        public void backToParentForm(string message)
        {
            // Feed windows are hidden rather than closed, and the matching forms are copied to a
            // list before the loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f is DataFeedForm).ToList())
            {
                form.Hide();
            }
            messageLB.Text = message;
            this.Show();
        }

        private void closeBT_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }
    }
}
