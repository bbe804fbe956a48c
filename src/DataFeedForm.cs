/*
 * Main window of a desktop price-feed client. On construction it downloads two pipe-separated
 * configuration strings that replace its built-in URLs, then starts a session-check thread and a
 * news thread, and runs a timer that calls the start handler every 30 seconds. The start handler
 * acts only on its first call. Both background loops run while checksum is non-empty, so clearing
 * it ends them. Text downloads go through DownloadString, which tags each URL with an operation
 * name for the transfer policy and the log and returns an empty string on IOException, and the
 * data folder is kept in the registry.
 */
using RenneBex.objects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Resources;
using Microsoft.Win32;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Net;
namespace RenneBex
{
    public partial class DataFeedForm : Form
    {



        private bool historyM1Ready = false;
        private bool historyIntradayReady = false;
        /// <summary>
        /// Starts unsignalled, so any thread that waits on it blocks until something calls Set.
        /// </summary>
        private readonly ManualResetEvent metaStockReady = new ManualResetEvent(false);
        private String STT_UPDATING_REALTIME_PRICE = "ĐANG CẬP NHẬT GIÁ EOD TỨC THỜI";
        private String STT_UPDATING_COMPANY_NAME = "ĐANG LẤY DANH SÁCH CÔNG TY";
        private String STT_UPDATING_HISTORY_PRICE = "ĐANG LẤY GIÁ QUÁ KHỨ";
        private String STT_DOWNLOADING_PROGRESS = "ĐANG TẢI GIÁ EOD";
        private String STT_UPDATING_PROGRESS = "ĐANG CẬP NHẬT GIÁ EOD MÃ ";
        private String STT_UPDATING_DC__PROGRESS = "ĐANG ĐIỀU CHỈNH GIÁ EOD MÃ ";
        private String STT_UPDATING_INTRADAY = "ĐANG CẬP NHẬT INTRADAY TỨC THỜI";
        private String LOGIN_FROM_OTHER_IP = "Tài khoản bạn đã được đăng nhập từ máy khác";
        /// <summary>
        /// Built-in defaults: the constructor overwrites this and most of the URLs below with parts
        /// of the endpoint configuration string.
        /// </summary>
        private string COMPANY_NAME_URL = "https://portal.example/datafeed/get_stock_data.php";
        private string URL_EOD_REALTIME =
            "http://dc1.quotehost.example/feed/eod_select.php?time={0}";

        private string URL_M1_REALTIME = "https://prices.minutehost.example/feed/m1_select.php?time={0}";
        private string COMMONDITY_NAME_URL = "https://portal.example/datafeed/get_index_commodities_data.php";
        private string CW_NAME_URL = "https://portal.example/datafeed/chungquyen";
        private string PHAISINH_NAME_URL = "https://portal.example/datafeed/phaisinh";
        private string GET_NEWS_URL = "https://portal.example/datafeed/get_news.php";
        private string URL_INTRADAY_REALTIME = "http://dc1.quotehost.example/feed/intraday_select.php?time={0}";
        private string URL_EOD_UPDATE = "https://portal.example/datafeed/get_eod_status.php";
        private string URL_MARKET = "https://portal.example/datafeed/market";
        /// <summary>
        /// The session check is also built on the portal setting, inside CheckThreadFunction rather
        /// than here.
        /// </summary>
        private string CACHE_URL = Properties.Settings.Default.portal + "cache.php";
        /// <summary>
        /// TextOperation matches these two URLs by prefix, because the constructor requests them
        /// with an email and version query appended.
        /// </summary>
        private string ENDPOINT_URL = Properties.Settings.Default.portal + "endpoint.php";

        /// <summary>
        /// These stay empty until the constructor fills them from parts 0 to 3 of the cache
        /// configuration string.
        /// </summary>
        private string EOD_ZIP_URL = "";
        private string INTRADAY_ZIP_URL = "";
        private string METASTOCK_ZIP_URL = "";
        private string M1_ZIP_URL = "";


        private int RATIO_REDOWNLOAD = 75;
        private string generationOutputRoot;

        /// <summary>
        /// BaseDirectory already ends with a separator, so these paths contain a doubled slash,
        /// which Windows path handling accepts.
        /// </summary>
        private string FILE_FORMAT = System.AppDomain.CurrentDomain.BaseDirectory + "/welrerix.data";
        private string FILE_LOG = System.AppDomain.CurrentDomain.BaseDirectory + "/log.data";
        private string FILE_7DAYS = System.AppDomain.CurrentDomain.BaseDirectory + "/log.data2";

        private Thread startThread;
        private Thread intradayThread;
        private Thread metaStockThread;
        private volatile bool generationStopped;
        private int generationNumber;
        private Thread amiThread;
        private volatile bool changedPath;
        private string lastIntradayDate = "000000";
        private string intradayDay;
        private string m1Day;
        private string lastM1Date = "000000";
        private string lastEODDate = "000000";
        private Hashtable dcPrices = new Hashtable();
        private ArrayList newsTitleLabelList = new ArrayList();
        private ArrayList newsTimeLabelList = new ArrayList();
        private ArrayList leftLabelList = new ArrayList();
        private List<Company> companies;
        private NotiForm notiF;
        /// <summary>
        /// Session token from login, shared by the UI thread, the check thread and the news thread,
        /// hence volatile. An empty value means the session is over, and both background loops stop
        /// at their next check.
        /// </summary>
        public volatile string checksum = "";
        public LoginForm parentForm;
        private long expiredDate;

        /// <summary>
        /// The constructor appends the version to this key name and to the value name below, so the
        /// first-use flag is kept separately for each version. For example, version "3" gives the
        /// key path ending "IFTRUN1STTIME3".
        /// </summary>
        private string KEY_NAME = @"HKEY_CURRENT_USER\IFTRUN1STTIME";

        private string KEY_NAME_NAME = "LONGLIVEIFT";

        private string KEY_NAME_SAVE_PATH = @"HKEY_CURRENT_USER\IFTSAVEPATH";

        private string KEY_NAME_NAME_SAVE_PATH = "SAVEPATHIFT";

        private ArrayList newsList = new ArrayList();
        private Thread checkThread;

        private string KEY_USERNAME_NAME = @"HKEY_CURRENT_USER\Mubju5ICkX";

        private string KEY_USERNAME_NAME_NAME = "vF7OUPBndl";



        /// <summary>
        /// Win32 values: the non-client left-button-down message and the caption hit-test code,
        /// used to let a mouse press drag the window.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;

        [System.Runtime.InteropServices.DllImportAttribute("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [System.Runtime.InteropServices.DllImportAttribute("user32.dll")]
        public static extern bool ReleaseCapture();
        [System.Runtime.InteropServices.DllImport("Gdi32.dll")]
        private static extern IntPtr CreateRoundRectRgn
        (
            int nLeftRect,     // x-coordinate of upper-left corner
            int nTopRect,      // y-coordinate of upper-left corner
            int nRightRect,    // x-coordinate of lower-right corner
            int nBottomRect,   // y-coordinate of lower-right corner
            int nWidthEllipse, // width of ellipse
            int nHeightEllipse // height of ellipse
         );
        /// <summary>
        /// Becomes true on the first startButton_Click and is never reset, so later timer ticks and
        /// clicks do nothing.
        /// </summary>
        private bool started;

        private Hashtable hashStockExchange = new Hashtable();
        private Hashtable hashStockIcb = new Hashtable();
        private Hashtable hashStockName = new Hashtable();
        private Hashtable hashStockBookValuePerShare = new Hashtable();
        private Hashtable hashStockForwardEPS = new Hashtable();

        private Hashtable hashStockEPS = new Hashtable();
        private Hashtable hashStockEPSEstCurrentYear = new Hashtable();
        private Hashtable hashStockEPSEstNextYear = new Hashtable();
        private Hashtable hashStockEPSEstNextQuarter = new Hashtable();
        private Hashtable hashStockProfitMargin = new Hashtable();
        private Hashtable hashStockReturnOnAssets = new Hashtable();
        private Hashtable hashStockReturnOnEquity = new Hashtable();

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.TextBox folderPathTextBox;
        private System.Windows.Forms.Button startButton;
        private System.Windows.Forms.Label cbLabel;
        private System.Windows.Forms.Button askBT;
        private System.Windows.Forms.Button chatBT;
        private System.Windows.Forms.Button CloseBT;
        private System.Windows.Forms.Button selectBT;
        private System.Windows.Forms.Label versionLB1;
        private Label statusLB;
        private Button minimizeBT;
        private System.Windows.Forms.Panel newsPanel;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button logoutBt;
        private Label sttIntradayLb;
        private Button pluginBT;
        private Button amiBt;
        private Label label3;
        private Label vipTB;
        private Label nameTB;
        private Label versionLB;
        private Random random = new Random();
        public DataFeedForm(string nameOfUser, LoginForm parentForm, long expiredDate, string checksum, string version)
        {
            // Process-wide .NET networking settings, applied before the first download in this
            // constructor.
            System.Net.ServicePointManager.Expect100Continue = true;
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;

            InitializeComponent();
            // Logging starts at the fallback path because the data folder is not yet known; later
            // in the constructor it moves into that folder.
            FILE_LOG = io.FeedLog.FallbackPath;
            io.FeedLog.Configure(FILE_LOG);
            io.FeedLog.Info(
                "app.start",
                "version=" + System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(DataFeedForm).Assembly.Location).ProductVersion +
                " os=" + Environment.OSVersion + " clr=" + Environment.Version + " process64=" + Environment.Is64BitProcess);
            UpdateVersionLabel();
            var cache_url = CACHE_URL + "?email=" + getUsername() + "&v=" + LoginForm.version;
            // If the download fails, DownloadString returns "", which splits into one part, so the
            // check below throws instead of reading a missing index.
            string cache_result = DownloadString(cache_url);
            var cache_sp = cache_result.Split(new string[] { "|" }, StringSplitOptions.None);
            if (cache_sp.Length < 4)
            {
                io.FeedLog.Warn(
                    "config.invalid",
                    "operation=config-cache expectedParts=4 actualParts=" + cache_sp.Length);
                throw new InvalidDataException("Invalid cache configuration; see " + FILE_LOG);
            }
            // Parts are taken by position: 0 is EOD, 1 is intraday, 2 is MetaStock and 3 is M1.
            // Parts past index 3 are ignored.
            EOD_ZIP_URL = cache_sp[0];
            INTRADAY_ZIP_URL = cache_sp[1];
            METASTOCK_ZIP_URL = cache_sp[2];
            M1_ZIP_URL = cache_sp[3];

            var endpoint_url = ENDPOINT_URL + "?email=" + getUsername() + "&v=" + LoginForm.version;
            string endpoint_result = DownloadString(endpoint_url);
            var endpoint_sp = endpoint_result.Split(new string[] { "|" }, StringSplitOptions.None);
            // At least 14 parts are required, because index 13 is read. Indices 1, 2, 8 and 10 are
            // not read here.
            if (endpoint_sp.Length < 14)
            {
                io.FeedLog.Warn(
                    "config.invalid",
                    "operation=config-endpoints expectedParts=14 actualParts=" + endpoint_sp.Length);
                throw new InvalidDataException("Invalid endpoint configuration; see " + FILE_LOG);
            }
            COMPANY_NAME_URL = endpoint_sp[0];
            COMMONDITY_NAME_URL = endpoint_sp[3];

            CW_NAME_URL = endpoint_sp[4];

            PHAISINH_NAME_URL = endpoint_sp[5];

            GET_NEWS_URL = endpoint_sp[6];

            URL_INTRADAY_REALTIME = endpoint_sp[7] + "&email=" + getUsername();

            URL_EOD_UPDATE = endpoint_sp[9];

            // Trim strips stray whitespace or line endings around the last parts of the string
            // before the query suffix is added.
            URL_EOD_REALTIME = endpoint_sp[11].Trim() + "&v=" + LoginForm.version + "&email=" + getUsername();

            URL_MARKET = endpoint_sp[12];
            URL_M1_REALTIME = endpoint_sp[13].Trim() + "&v=" + LoginForm.version + "&email=" + getUsername();

            //INIT
            KEY_NAME = KEY_NAME + version;
            // Must run before anything reads the first-use flag through getFirstUse or
            // setFirstUse, or the unversioned key would be used.
            KEY_NAME_NAME = KEY_NAME_NAME + version;
            checkThread = new Thread(new ThreadStart(CheckThreadFunction));
            checkThread.IsBackground = true;

            this.expiredDate = expiredDate;
            // expiredDate is taken as seconds since the Unix epoch. For example, 86400 adds one
            // day and shows 02/01/1970.
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);

            vipTB.Text = "Tài khoản là VIP tới " + dt.AddSeconds(expiredDate).ToString("dd/MM/yyyy");
            this.checksum = checksum;


            // The thread is started only after checksum is assigned: its loop condition checks for
            // a non-empty checksum, so starting it earlier would let it exit at once.
            checkThread.Start();



            this.parentForm = parentForm;
            this.StartPosition = FormStartPosition.CenterScreen;

            nameTB.Text = nameOfUser;

            // The log path depends on folderPathTextBox, so setDataPath has to run first.
            setDataPath();
            this.FILE_LOG = folderPathTextBox.Text + "\\\\log.data";
            io.FeedLog.Configure(this.FILE_LOG);
            versionLB1.BackColor = Color.Transparent;
            versionLB.BackColor = Color.Transparent;
            statusLB.BackColor = Color.Transparent;
            sttIntradayLb.BackColor = Color.Transparent;
            this.selectBT.FlatAppearance.BorderColor = Color.FromArgb(0, 255, 255, 255);
            createNewsSlots();
            notiF = new NotiForm("title", "create_at", "link");

            Thread newsThread = new Thread(getRealTimeNews);
            newsThread.IsBackground = true;
            // Like the check thread, this loop depends on checksum, which is already set at this
            // point.
            newsThread.Start();


            // The timer is never stopped, but startButton_Click ignores every call after the
            // first. The first tick, about 30 seconds after construction, starts the work if the
            // user has not clicked already.
            System.Windows.Forms.Timer startTimer = new System.Windows.Forms.Timer();
            startTimer.Interval = 30000;
            startTimer.Tick += (s, e) => this.startButton_Click(s, e);
            startTimer.Start();
        }
        private void UpdateVersionLabel()
        {
            versionLB.Text = System.Diagnostics.FileVersionInfo
                .GetVersionInfo(typeof(DataFeedForm).Assembly.Location).ProductVersion;
            versionLB.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            // Places the label 6 pixels in from the bottom-right corner. The anchor keeps it there
            // when the form is resized.
            versionLB.Left = ClientSize.Width - versionLB.Width - 6;
            versionLB.Top = ClientSize.Height - versionLB.Height - 6;
        }
        private string RemoveBom(string p)
        {
            // To cater for the situation that the string returned by url request may contain
            // byte of order mask which could make ANSII C# string no longer equal normal ANSII string
            if (p.Length == 0)
            {
                return "";
            }
            return p.Replace("\0", "").Trim('\uFEFF', '\u200B');
        }


        /// <summary>
        /// Maps a URL to an operation name for the transfer policy and the log. The session check
        /// is recognised by its path, the two configuration URLs by prefix because they carry query
        /// strings, and the two status URLs only by exact equality. Anything else is "legacy-text".
        /// </summary>
        private string TextOperation(string link)
        {
            Uri uri;
            bool absolute = Uri.TryCreate(link, UriKind.Absolute, out uri);
            bool sessionCheck = absolute && uri.AbsolutePath.EndsWith(
                "/check1person.php", StringComparison.OrdinalIgnoreCase);
            if (sessionCheck)
            {
                return "session-check";
            }
            if (!String.IsNullOrEmpty(CACHE_URL) &&
                link.StartsWith(CACHE_URL, StringComparison.Ordinal))
            {
                return "config-cache";
            }
            if (!String.IsNullOrEmpty(ENDPOINT_URL) &&
                link.StartsWith(ENDPOINT_URL, StringComparison.Ordinal))
            {
                return "config-endpoints";
            }
            if (link == URL_EOD_UPDATE)
            {
                return "eod-status";
            }
            if (link == URL_MARKET)
            {
                return "market-metadata";
            }
            return "legacy-text";
        }

        /// <summary>
        /// Only IOException is caught: it is logged at the current FILE_LOG and turned into "".
        /// Other exceptions propagate to the caller, so the constructor can fail on them as well as
        /// on short configuration strings.
        /// </summary>
        private string DownloadString(string link)
        {
            string operation = TextOperation(link);
            try
            {
                return RemoveBom(io.FeedTransfer.GetText(link, new io.TransferPolicy
                {
                    Operation = operation,
                    AllowEmptyText = operation == "session-check" ||
                        operation == "eod-status" ||
                        operation == "market-metadata"
                }, null));
            }
            catch (IOException ex)
            {
                io.FeedLog.WriteAt(FILE_LOG, "ERROR", operation, io.FeedLog.Describe(ex));
                return String.Empty;
            }
        }

        protected override void WndProc(ref Message m)
        {

            // 0x84 is the Win32 non-client hit-test message. The base handler runs first, and its
            // result is changed only when it reports the client area (1).
            if (m.Msg == 0x84)
            {
                base.WndProc(ref m);
                if ((int)m.Result == 0x1)
                {
                    // The low and high 16 bits of LParam carry the screen X and Y, and the
                    // Point(int) constructor splits them the same way. unchecked stops the 64-bit
                    // value from overflowing the int cast.
                    var vPoint = new Point(unchecked((int)m.LParam.ToInt64()));

                    var vPadding = 10;
                    vPoint = PointToClient(vPoint);
                    // Within 10 pixels of an edge, the standard Win32 codes for the corners (13,
                    // 14, 16, 17) and edges (10, 11, 12, 15) are returned so the window can be
                    // resized there. Everywhere else the caption code is returned, so the whole
                    // inner area drags the window.
                    if (vPoint.Y <= vPadding)
                    {
                        if (vPoint.X <= vPadding)
                            m.Result = (IntPtr)13;
                        else if (vPoint.X >= (Size.Width - vPadding))
                            m.Result = (IntPtr)14;
                        else m.Result = (IntPtr)12;
                    }
                    else if (vPoint.Y <= (Size.Height - vPadding))
                    {
                        if (vPoint.X <= vPadding)
                            m.Result = (IntPtr)10;
                        else if (vPoint.X >= (Size.Width - vPadding))
                            m.Result = (IntPtr)11;
                        else m.Result = (IntPtr)HT_CAPTION;
                    }
                    else
                    {
                        if (vPoint.X <= vPadding)
                            m.Result = (IntPtr)16;
                        else if (vPoint.X >= (Size.Width - vPadding))
                            m.Result = (IntPtr)17;
                        else m.Result = (IntPtr)15;
                    }


                }
            }
            else
                base.WndProc(ref m);

        }

        protected override CreateParams CreateParams
        {
            get
            {
                const int CS_DROPSHADOW = 0x20000;
                CreateParams cp = base.CreateParams;
                // Adds the class style that gives the window a drop shadow.
                cp.ClassStyle |= CS_DROPSHADOW;
                return cp;
            }
        }





        private void setFirstUse()
        {
            Registry.SetValue(KEY_NAME, KEY_NAME_NAME, "1");
        }

        private bool getFirstUse()
        {
            try
            {
                // Registry.GetValue returns null when the key does not exist. int.Parse(null) then
                // throws, so a missing key or a non-numeric value reports first use, and any
                // integer reports not first use.
                var username = (string)Registry.GetValue(KEY_NAME, KEY_NAME_NAME, "0");
                int.Parse(username);
                return false;
            }
            catch (Exception e)
            {
                return true;
            }
        }

        private string getUsername()
        {
            return Properties.Settings.Default.username;
        }

        /// <summary>
        /// Every 30 seconds asks which session the account has now; another session's checksum
        /// means it was signed in elsewhere, which ends this one. The loop ends after a logout.
        /// </summary>
        private void CheckThreadFunction()
        {
            // The loop condition is re-checked only after each 30-second sleep. The copy into
            // current means the empty check and the request both use the same token, even if
            // another thread clears checksum in between.
            while (checksum != "")
            {
                Thread.Sleep(30000);
                string current = checksum;
                if (current == "")
                {
                    return;
                }
                string reply = DownloadString(Properties.Settings.Default.portal + "check1person.php?email=" + getUsername() + "&checksum=" + current);
                // An empty reply, which is what a failed request returns, is ignored. Only a
                // non-empty reply that differs from the token ends the session.
                if (reply != "" && reply != current)
                {
                    // Clearing the token first stops this loop and the news loop. Invoke then runs
                    // the return to the login form on the UI thread and blocks until it is done.
                    checksum = "";
                    this.Invoke(new Action(() => parentForm.backToParentForm(LOGIN_FROM_OTHER_IP)));
                }
            }
        }

        private void setSavePath(string newPath)
        {
            Registry.SetValue(KEY_NAME_SAVE_PATH, KEY_NAME_NAME_SAVE_PATH, newPath);
        }

        private string getSavePath()
        {
            try
            {
                // An empty string means no path has been saved, and setDataPath then picks a
                // default.
                return (string)Registry.GetValue(KEY_NAME_SAVE_PATH, KEY_NAME_NAME_SAVE_PATH, "");
            }
            catch (Exception e)
            {
                return "";
            }
        }



        private void setDataPath()
        {
            var savePath = getSavePath();
            // A saved path always wins and is not checked for existence.
            if (savePath != null && savePath != "")
            {
                this.folderPathTextBox.Text = savePath;

                return;
            }

            // Every fixed drive whose name does not start with C overwrites the text, so the last
            // one enumerated wins. For example, with C:\, D:\ and E:\ the result is "E:\ami".
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.Fixed && !drive.Name.StartsWith("C"))
                {
                    this.folderPathTextBox.Text = drive.Name + "ami";
                }
            }

            // Reached with the text still "ami" when no such drive exists, assuming that is the
            // text set before this runs. The result is always written back to the registry, so
            // later runs take the early return.
            if (this.folderPathTextBox.Text == "ami")
            {
                this.folderPathTextBox.Text = "C:\\ami";
            }
            setSavePath(this.folderPathTextBox.Text);
        }


        private void createNewsSlots()
        {
            // Builds 20 slots, each 100 pixels tall: the title at 16+i*100, the time just below it
            // at 90+i*100 (16 plus the title height of 74), and the left image spanning both. For
            // example, slot 2 has its title at y 216 and its time at y 290.
            for (var i = 0; i < 20; i++)
            {
                var newsTitle = new System.Windows.Forms.Button();
                var leftNews = new System.Windows.Forms.Button();
                var timeNews = new System.Windows.Forms.Button();
                timeNews.BackColor = System.Drawing.Color.Transparent;
                timeNews.BackgroundImage = global::RenneBex.Properties.Resources.right_top_news;
                timeNews.FlatAppearance.BorderSize = 0;
                timeNews.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
                timeNews.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
                timeNews.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                timeNews.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                timeNews.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
                timeNews.Location = new System.Drawing.Point(77, 90 + i * 100);
                // Name holds the slot index, which newsSlot_Click parses back to pick the news
                // item.
                timeNews.Name = i + "";
                timeNews.Size = new System.Drawing.Size(240, 20);
                timeNews.TabIndex = 2;
                timeNews.TextAlign = System.Drawing.ContentAlignment.TopRight;
                timeNews.UseVisualStyleBackColor = true;

                leftNews.BackgroundImage = global::RenneBex.Properties.Resources.leftnews;
                leftNews.FlatAppearance.BorderSize = 0;
                leftNews.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
                leftNews.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
                leftNews.FlatStyle = System.Windows.Forms.FlatStyle.Flat;

                leftNews.Location = new System.Drawing.Point(0, 16 + i * 100);
                leftNews.Name = i + "";
                leftNews.Size = new System.Drawing.Size(80, 100);

                leftNews.TabIndex = 1;

                leftNews.UseVisualStyleBackColor = true;

                newsTitle.BackColor = System.Drawing.Color.Transparent;
                newsTitle.BackgroundImage = global::RenneBex.Properties.Resources.right_top_news___Copy1;
                newsTitle.FlatAppearance.BorderSize = 0;
                newsTitle.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
                newsTitle.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
                newsTitle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                newsTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));

                newsTitle.Location = new System.Drawing.Point(77, 16 + i * 100);
                newsTitle.Name = i + "";

                newsTitle.Size = new System.Drawing.Size(240, 74);

                newsTitle.TabIndex = 0;
                newsTitle.TextAlign = System.Drawing.ContentAlignment.BottomLeft;

                newsTitle.UseVisualStyleBackColor = true;
                // An alpha of 0 makes the flat borders invisible.
                newsTitle.FlatAppearance.BorderColor = Color.FromArgb(0, 255, 255, 255);
                leftNews.FlatAppearance.BorderColor = Color.FromArgb(0, 255, 255, 255);
                timeNews.FlatAppearance.BorderColor = Color.FromArgb(0, 255, 255, 255);
                this.newsPanel.Controls.Add(newsTitle);
                this.newsPanel.Controls.Add(leftNews);
                this.newsPanel.Controls.Add(timeNews);
                // The three lists are filled in the same order, so index i in each refers to slot
                // i, which getRealTimeNews relies on.
                this.newsTitleLabelList.Add(newsTitle);
                this.newsTimeLabelList.Add(timeNews);
                this.leftLabelList.Add(leftNews);
                newsTitle.Click += new System.EventHandler(this.newsSlot_Click);
                leftNews.Click += new System.EventHandler(this.newsSlot_Click);
                timeNews.Click += new System.EventHandler(this.newsSlot_Click);
            }
        }

        private void newsSlot_Click(object sender, EventArgs e)
        {
            // Slots beyond the number of loaded news items do nothing when clicked.
            var index = int.Parse(((Button)sender).Name);
            if (newsList.Count > index)
            {
                var slug = ((News)newsList[index]).slug;
                System.Diagnostics.Process.Start(NewsPage(slug));
            }
        }

        private string NewsPage(string slug)
        {
            // Adds ".html" unless the slug already ends with "html". For example, "abc" becomes
            // "abc.html" and "abc.html" is left unchanged.
            return "https://portal.example/news/" + slug + (slug.EndsWith("html") ? "" : ".html");
        }

        /// <summary>
        /// Fetches the news list, fills the slots and pops up a newly arrived newest item; a
        /// failed round is logged and tried again on the next one.
        /// </summary>
        private void getRealTimeNews()
        {
            while (checksum != "")
            {
                try
                {
                    JObject json = JObject.Parse(io.FeedTransfer.GetText(GET_NEWS_URL, new io.TransferPolicy { Operation = "news" }));
                    ArrayList latest = new ArrayList();
                    foreach (JToken item in json["data"])
                    {
                        latest.Add(new News(item["title"].ToString(), item["slug"].ToString(), item["create_at"].ToString()));
                    }
                    // The list is replaced as a whole rather than edited, so newsSlot_Click on the
                    // UI thread sees either the old list or the new one.
                    ArrayList previous = newsList;
                    newsList = latest;
                    // Slots past the end of the new list are blanked, so titles from an earlier,
                    // longer list do not remain.
                    for (int i = 0; i < newsTitleLabelList.Count; i++)
                    {
                        SetControlPropertyThreadSafe((Control)newsTitleLabelList[i], "Text", i < latest.Count ? ((News)latest[i]).title : "");
                        SetControlPropertyThreadSafe((Control)newsTimeLabelList[i], "Text", i < latest.Count ? ((News)latest[i]).create : "");
                    }
                    // The popup is skipped on the first successful fetch, when previous is empty,
                    // and whenever the newest slug already appeared in the last list.
                    if (previous.Count > 0 && latest.Count > 0 && !previous.Cast<News>().Any(n => n.slug == ((News)latest[0]).slug))
                    {
                        News newest = (News)latest[0];
                        // The popup is created with BeginInvoke, so the form is owned by the UI
                        // thread and this loop does not wait for it.
                        this.BeginInvoke(new Action(() =>
                        {
                            notiF = new NotiForm(newest.title, newest.create, NewsPage(newest.slug));
                            notiF.Show();
                        }));
                    }
                }
                catch (Exception ex)
                {
                    io.FeedLog.Error("news.failed", ex, "");
                }
                // Rounds are three minutes apart whether they succeed or fail. The loop stops only
                // when checksum is found empty at the top.
                Thread.Sleep(180000);
            }
        }

        private void DataFeedForm_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Releasing mouse capture and posting a non-client button-down on the caption
                // starts a native window drag from a press inside the form.
                ReleaseCapture();
                SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
            }
        }


        private void startButton_Click(object sender, EventArgs e)
        {
            if (started) return;
            // The flag is set before the enabled check, so even a call that finds the button
            // disabled blocks all later calls.
            started = true;
            if (startButton.Enabled == false) return;
            startButton.Enabled = false;
            // At most one worker thread is ever created, and as a background thread it does not
            // keep the process alive.
            if (startThread == null)
            {
                startThread = new Thread(new ThreadStart(WriteStockData));
                startThread.IsBackground = true;
                startThread.Start();
            }
        }


        private void logToFile(string functionname, string errMess, bool firstTime = false)
        {
            // Writes to whatever FILE_LOG currently holds, using functionname as the operation.
            // The firstTime parameter does not affect the output.
            io.FeedLog.WriteAt(this.FILE_LOG, "ERROR", functionname, errMess);
        }

    }

}
