/*
 * Drives the sign-in, plugin-install and feed windows through their private controls and fields: a
 * second launch while the product-named mutex is held, sign-in validation and the portal's
 * refusal, logout, a session taken over by another checksum, the feed window's account, folder and
 * news slots, and the plugin install. Several tests depend on the Portal fixture's email, pages
 * and stored sessions.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace RenneBex.Tests
{
    public class FormTests
    {
        /// <summary>
        /// Must match the sign-in message exactly for the session-takeover test.
        /// </summary>
        private const string LoginFromOtherIp = "Tài khoản bạn đã được đăng nhập từ máy khác";

        [Fact]
        public void ASecondLaunchOnlyShowsTheStillRunningMessage()
        {
            string shown = null;
            // The first instance holds the mutex named after the product.
            Mutex running = new Mutex(true, typeof(LoginForm).Assembly.GetCustomAttribute<AssemblyProductAttribute>().Product);
            // Polls every 200 ms for a window whose type name contains MessageBox, so the blocking
            // message shown by Main can be read and closed.
            System.Windows.Forms.Timer timer = Ui.Run(() => new System.Windows.Forms.Timer { Interval = 200 });
            timer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
                {
                    // Joins the dialog's control texts with | and appends its private msgbox_text
                    // field, so the expected text is found wherever the dialog keeps it.
                    shown = string.Join("|", open.Controls.Cast<Control>().Select(c => c.Text)) + Ui.Field<string>(open, "msgbox_text");
                    timer.Stop();
                    // Closing the dialog lets Main return; stopping first keeps the handler from
                    // firing again.
                    open.Close();
                }
            };
            Ui.Run(() => timer.Start());
            // Program.Main is private static and runs with the mutex already owned, so it must
            // take the second-instance path.
            Ui.Run(() => typeof(LoginForm).Assembly.GetType("RenneBex.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null));
            // Released only after Main has returned, by the thread that created it owned, so later
            // launches can take it.
            running.ReleaseMutex();
            Assert.Contains("Chương trình vẫn đang chạy dưới khay hệ thống", shown);
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>().ToList(), f => f is LoginForm && f.Visible);
        }

        [Fact]
        public void SignInAsksForBothFieldsAndShowsTheLicenceServersRefusal()
        {
            string portal = Portal.Url;
            LoginForm login = Ui.Run(() => { LoginForm form = new LoginForm(); form.Show(); return form; });
            Label message = Ui.Control<Label>(login, "messageLB");
            // An empty email alone must stop the click with the missing-field prompt.
            Ui.Run(() => { Ui.Control<TextBox>(login, "emailTB").Text = ""; Ui.Control<Button>(login, "loginBT").PerformClick(); });
            Assert.Equal("Vui lòng nhập email và mật khẩu", Ui.Text(message));

            Ui.Run(() =>
            {
                Ui.Control<TextBox>(login, "emailTB").Text = Portal.Email;
                Ui.Control<TextBox>(login, "passwordTB").Text = "mật khẩu";
                Ui.Control<Button>(login, "loginBT").PerformClick();
            });
            // The label shows the portal's refusal verbatim; the expected text is fetched with
            // placeholder credentials, so the refusal does not depend on them.
            Assert.Equal(Portal.Get("login.php?email=x&password=y"), Ui.Text(message));
            Assert.True(Ui.Run(() => login.Visible));
            // A refused sign-in leaves the login form up and no visible DataFeedForm.
            Assert.DoesNotContain(Ui.Run(() => Application.OpenForms.Cast<Form>().ToList()), f => f is DataFeedForm && f.Visible);
            Ui.Run(() => login.Hide());
        }

        [Fact]
        public void LogoutReturnsToTheSignInForm()
        {
            using (Feed feed = new Feed())
            {
                feed.Click("logoutBt");
                // Logout empties the session checksum.
                Assert.Equal("", feed.Form.checksum);
                Assert.True(Ui.Run(() => feed.Login.Visible && !feed.Form.Visible));
            }
        }

        [Fact]
        public void ASessionSignedInElsewhereSendsThisOneBackToSignIn()
        {
            string mine = Guid.NewGuid().ToString("N"), theirs = Guid.NewGuid().ToString("N");
            // Registering mine and then theirs for the same email leaves theirs as the portal's
            // current checksum, so a feed started with mine is stale.
            Portal.Get("check1person.php?email=" + Portal.Email + "&checksum=" + mine);
            Portal.Get("check1person.php?email=" + Portal.Email + "&checksum=" + theirs);
            using (Feed feed = new Feed(checksum: mine))
            {
                // Waits, limit 45, for the session check to bring the login form back.
                Ui.Wait(() => Ui.Run(() => feed.Login.Visible), 45, "the session check");
                Assert.Equal(LoginFromOtherIp, Ui.Text(Ui.Control<Label>(feed.Login, "messageLB")));
                Assert.Equal("", feed.Form.checksum);
                Assert.False(Ui.Run(() => feed.Form.Visible));
            }
        }

        [Fact]
        public void TheFeedWindowOpensWithTheAccountTheSavedFolderAndTwentyNewsSlots()
        {
            using (Feed feed = new Feed())
            {
                Assert.Equal("Người Thử", Ui.Text(Ui.Control<Label>(feed.Form, "nameTB")));
                Assert.Equal("Tài khoản là VIP tới 01/01/2030", Ui.Text(Ui.Control<Label>(feed.Form, "vipTB")));
                Assert.Equal("1.9902", Ui.Text(Ui.Control<Label>(feed.Form, "versionLB")));
                Assert.Equal(feed.Folder, Ui.Text(Ui.Control<TextBox>(feed.Form, "folderPathTextBox")));
                Assert.Equal(20, Ui.Field<ArrayList>(feed.Form, "newsTitleLabelList").Count);
                Assert.True(File.Exists(Path.Combine(feed.Folder, "log.data")));
            }
        }

        [Fact]
        public void NewsSlotsHoldThePortalsNewsAndOpenTheirPages()
        {
            using (Feed feed = new Feed())
            {
                // Waits for the three items the portal serves.
                Ui.Wait(() => Ui.Field<ArrayList>(feed.Form, "newsList").Count == 3, 20, "the news");
                ArrayList titles = Ui.Field<ArrayList>(feed.Form, "newsTitleLabelList"), times = Ui.Field<ArrayList>(feed.Form, "newsTimeLabelList");
                Newtonsoft.Json.Linq.JArray expected = (Newtonsoft.Json.Linq.JArray)Newtonsoft.Json.Linq.JObject.Parse(Portal.Get("get_news.php"))["data"];
                // Slots fill in portal order; the fourth, beyond the three items, stays empty.
                Assert.Equal(expected.Select(n => (string)n["title"]).Concat(new[] { "" }), Enumerable.Range(0, 4).Select(i => Ui.Text((Control)titles[i])));
                Assert.Equal((string)expected[0]["create_at"], Ui.Text((Control)times[0]));

                Assert.Equal("https://portal.example/news/vn-index-vuot-moc-1300-diem.html", Ui.Call(feed.Form, "NewsPage", "vn-index-vuot-moc-1300-diem"));
                // A slug already ending in .html gets no second suffix.
                Assert.Equal("https://portal.example/news/khoi-ngoai-mua-rong-phien-thu-ba.html", Ui.Call(feed.Form, "NewsPage", "khoi-ngoai-mua-rong-phien-thu-ba.html"));
                // A slot past the loaded news opens nothing.
                Ui.Run(() => ((Button)titles[5]).PerformClick());
            }
        }

        [Fact]
        public void ThePluginInstallsIntoTheChosenAmiBrokerFolder()
        {
            string portal = Portal.Url;
            string folder = Path.Combine(Path.GetTempPath(), "rennebex-ami-" + Guid.NewGuid().ToString("N"));
            InstallExtensionForm form = Ui.Run(() => { InstallExtensionForm f = new InstallExtensionForm(); f.Show(); return f; });
            Ui.Run(() => Ui.Control<Button>(form, "installBT").PerformClick());
            Assert.Equal("Hãy chọn thư mục AmiBroker trước.", Ui.Text(Ui.Control<Label>(form, "statusLB")));

            // The folder is a fresh path that does not exist yet.
            Ui.Run(() => { Ui.Control<TextBox>(form, "folderTB").Text = folder; Ui.Control<Button>(form, "installBT").PerformClick(); });
            // The installed file must hold the portal's plugin.dll contents, compared as trimmed
            // text.
            Assert.Equal(Portal.Get("plugin.dll"), File.ReadAllText(Path.Combine(folder, "Plugins", "RenneBex.dll")).Trim());
            Assert.Equal("Đã cài plugin. Hãy khởi động lại AmiBroker.", Ui.Text(Ui.Control<Label>(form, "statusLB")));
            Ui.Run(() => form.Close());
        }
    }
}
