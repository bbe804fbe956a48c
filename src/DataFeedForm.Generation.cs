/*
 * Runs one feed "generation" at a time: RunStockData loads companies and end-of-day prices, starts
 * the amiThread, metaStockThread and intradayThread workers, then polls realtime prices every
 * second until FeedCancelled turns true. A folder change starts a new generation; logout or an
 * unhandled error ends the loop. WriteIntradayData downloads the intraday and M1 history archives,
 * imports them, waits for metaStockReady, then polls both realtime streams and appends candles
 * through writeDAT. The workers share the cursor strings lastIntradayDate/lastM1Date, the accepted
 * days intradayDay/m1Day and the three cancellation flags, so RunStockData joins every worker
 * before it resets them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenneBex.objects;
using RenneBex.io;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using Microsoft.CSharp;

namespace RenneBex
{
    public partial class DataFeedForm : Form
    {
        /// <summary>
        /// Fetches one realtime batch from the cursor already reached and records which trading day
        /// the server is on. If the server reports a day ordinally later than the accepted one, the
        /// day has rolled over, so the cursor drops to zero and the whole new day is fetched again.
        /// The returned date becomes the accepted day unless it is older; ApplyRealtimeStream later
        /// advances the cursor only when the batch date equals this accepted day.
        /// </summary>
        private JObject FetchRealtime(string url, bool minute)
        {
            // The supplied cursor is the last candle time already stored; it is substituted into
            // the URL's format placeholder.
            string suppliedDate = minute ? lastM1Date : lastIntradayDate;
            string acceptedDate = minute ? m1Day : intradayDay;
            JObject root = FeedTransfer.GetRealtime(
                string.Format(url, suppliedDate),
                new TransferPolicy { Operation = minute ? "m1-realtime" : "intraday-realtime" },
                FeedCancelled);
            string supplier = root["date"].ToString();
            // A null accepted day means the first fetch of this generation, so no rollover check
            // is possible and the reply is taken as is.
            if (acceptedDate != null && string.CompareOrdinal(supplier, acceptedDate) > 0)
            {
                if (minute)
                {
                    // The cursor is reset before the refetch so that, if the second request
                    // throws, the next poll still starts the new day from zero.
                    lastM1Date = "0000";
                }
                else
                {
                    lastIntradayDate = "000000";
                }
                root = FeedTransfer.GetRealtime(
                    string.Format(url, minute ? "0000" : "000000"),
                    new TransferPolicy { Operation = minute ? "m1-day-reset" : "intraday-day-reset" },
                    FeedCancelled);
                supplier = root["date"].ToString();
            }
            // An ordinally older server date leaves the accepted day unchanged, so that stale
            // batch cannot advance the cursor.
            if (acceptedDate == null || string.CompareOrdinal(supplier, acceptedDate) >= 0)
            {
                if (minute)
                {
                    m1Day = supplier;
                }
                else
                {
                    intradayDay = supplier;
                }
            }
            return root;
        }

        /// <summary>
        /// Writes one realtime batch for every listed company and returns whether all files were
        /// written. Every symbol is parsed before any file is touched, so a malformed array or a
        /// parse error aborts the batch with no writes. The cursor moves forward only after a
        /// complete, non-empty batch for the accepted day; otherwise the next poll requests the
        /// same range again.
        /// </summary>
        private bool ApplyRealtimeStream(JObject root, List<Company> feedCompanies, string folder, bool minute)
        {
            string date = root["date"].ToString();
            Dictionary<Company, string[]> pending = new Dictionary<Company, string[]>();
            List<string> all = new List<string>();
            foreach (Company comp in feedCompanies)
            {
                JToken tok = root["data"][comp.symbol];
                // Symbols absent from the batch are skipped, not treated as errors.
                if (tok == null)
                {
                    continue;
                }
                JArray arr = tok as JArray;
                if (arr == null || arr.Any(i => i.Type != JTokenType.String))
                {
                    throw new InvalidDataException("Invalid symbol candle array.");
                }
                string[] data = arr.Select(i => (string)i).ToArray();
                // The parsed records are discarded; this call only makes a parse failure surface
                // before any write.
                if (minute) PriceHistory.M1(date, data); else PriceHistory.Intraday(date, data);
                pending[comp] = data;
                all.AddRange(data);
            }
            bool complete = true;
            foreach (KeyValuePair<Company, string[]> item in pending)
            {
                // Cancellation is checked between symbols so a stop request never waits for the
                // whole batch.
                if (FeedCancelled())
                {
                    throw new OperationCanceledException();
                }
                Company comp = item.Key;
                try
                {
                    // Only one of the two arrays is passed, which selects the intraday or M1 file
                    // in WriteDatCore; intraday data also goes to the second intraday file below.
                    writeDAT(ref comp, folder, date, minute ? null : item.Value, minute ? item.Value : null);
                    if (!minute) writeDATMetaStockIntraday(ref comp, date, item.Value);
                }
                catch (Exception ex)
                {
                    // A single failed symbol leaves earlier symbols written but keeps the cursor,
                    // so the next poll resends the batch and the upserts rewrite the same candles.
                    complete = false;
                    FeedLog.Error("feed.symbol.failed", ex, "stream=" + (minute ? "M1" : "Intraday") + " symbol=" + comp.symbol + " folder=" + comp.intradayPath + " file=" + comp.intradayFileNumber.ToString() + " date=" + date);
                }
            }
            if (complete && all.Count > 0 && date == (minute ? m1Day : intradayDay))
            {
                string overlap = PriceHistory.OverlapCursor(all.ToArray(), minute);
                string current = minute ? lastM1Date : lastIntradayDate;
                // The cursor only moves forward: if the overlap parses to 935 and the current
                // cursor to 930, it advances; a smaller overlap leaves it.
                if (int.Parse(overlap, System.Globalization.CultureInfo.InvariantCulture) > int.Parse(current, System.Globalization.CultureInfo.InvariantCulture))
                {
                    if (minute) lastM1Date = overlap; else lastIntradayDate = overlap;
                }
            }
            if (!complete)
            {
                FeedLog.Warn("feed.batch.incomplete", "stream=" + (minute ? "M1" : "Intraday") + " date=" + date + " symbols=" + pending.Count.ToString() + " candles=" + all.Count.ToString() + " cursorRetained=true");
            }
            return complete;
        }

        /// <summary>
        /// Worker started by RunStockData for each generation. It exits on cancellation or when
        /// neither history archive could be downloaded, otherwise it loops until FeedCancelled.
        /// </summary>
        void WriteIntradayData()
        {
            string root = Path.Combine(generationOutputRoot, "AmiBroker");
            FeedLog.Info("worker.start", "worker=intraday-m1 generation=" + generationNumber.ToString() + " folder=" + root);
            string temp = Path.Combine(root, "temp");
            historyIntradayReady = false; historyM1Ready = false;
            // Both archives download in parallel, and the joins make both flags final before they
            // are read.
            Thread intradayDownload = new Thread(() => { historyIntradayReady = DownloadHistoryArchive(INTRADAY_ZIP_URL, temp, "intraday", true); }) { IsBackground = true };
            Thread m1Download = new Thread(() => { historyM1Ready = DownloadHistoryArchive(M1_ZIP_URL, temp, "m1", true); }) { IsBackground = true };
            intradayDownload.Start(); m1Download.Start();
            intradayDownload.Join(); m1Download.Join();
            if (FeedCancelled()) return;
            // If only one archive arrived, the other stream is skipped in the loop below and the
            // status text says which.
            if (!historyIntradayReady && !historyM1Ready)
            {
                SetControlPropertyThreadSafe(sttIntradayLb, "Text", "Không tải xong lịch sử Intraday/M1; dữ liệu cũ được giữ lại.");
                return;
            }
            List<string> sourceRoots = new List<string>();
            // M1 roots are listed before intraday roots when the catalog is merged.
            if (historyM1Ready) sourceRoots.Add(Path.Combine(temp, "m1"));
            if (historyIntradayReady) sourceRoots.Add(Path.Combine(temp, "intraday"));
            List<Company> feedCompanies = HistoryCatalog.Merge(companies, sourceRoots.ToArray());
            Master.writeMaster(ref feedCompanies, root);
            int importFailures = 0;
            if (historyM1Ready) importFailures += ImportHistory(feedCompanies, root, true).Failed;
            if (historyIntradayReady) importFailures += ImportHistory(feedCompanies, root, false).Failed;
            // Waits in 100 ms steps so cancellation is noticed while the metaStockThread is still
            // running; RunStockData resets metaStockReady and the metaStockThread's finally block
            // sets it.
            while (!metaStockReady.WaitOne(100))
            {
                if (FeedCancelled()) return;
            }
            FeedLog.Info("history.ready", "generation=" + generationNumber.ToString() + " intraday=" + historyIntradayReady.ToString() + " m1=" + historyM1Ready.ToString() + " importFailures=" + importFailures.ToString());
            setFirstUse();
            DateTime currentDay = MarketDay();
            while (!FeedCancelled())
            {
                // On a new market day both cursors return to zero so the first poll requests the
                // full day.
                if (MarketDay() != currentDay)
                {
                    lastIntradayDate = "000000"; lastM1Date = "0000";
                    currentDay = MarketDay();
                }
                // Intraday is polled before M1 in each cycle.
                foreach (bool minute in new[] { false, true })
                {
                    if (minute ? !historyM1Ready : !historyIntradayReady)
                    {
                        continue;
                    }
                    try
                    {
                        JObject feed = FetchRealtime(minute ? URL_M1_REALTIME : URL_INTRADAY_REALTIME, minute);
                        ApplyRealtimeStream(feed, feedCompanies, root, minute);
                    }
                    catch (OperationCanceledException) { return; }
                    catch (Exception e1) { logToFile(minute ? "WriteIntradayData(M1)" : "WriteIntradayData(Intraday)", e1.Message, true); }
                }
                NotifyBroker();
                SetControlPropertyThreadSafe(sttIntradayLb, "Text", importFailures > 0 ? "Realtime đang chạy; " + importFailures.ToString() + " file lịch sử lỗi, xem log.data." : (!historyIntradayReady ? "M1 đang cập nhật; Intraday chưa tải được lịch sử." : !historyM1Ready ? "Intraday đang cập nhật; M1 chưa tải được lịch sử." : STT_UPDATING_INTRADAY));
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// True after logout clears checksum, after a folder change, or once RunStockData's finally
        /// block marks this generation stopped; every worker loop polls it.
        /// </summary>
        bool FeedCancelled()
        {
            return checksum == "" || changedPath || generationStopped;
        }

        /// <summary>
        /// Called from the generation thread, so the text box is read through Invoke on the UI
        /// thread when needed.
        /// </summary>
        string SelectedOutputRoot()
        {
            if (!folderPathTextBox.InvokeRequired)
            {
                return folderPathTextBox.Text;
            }
            return (string)folderPathTextBox.Invoke(new Func<string>(() => folderPathTextBox.Text));
        }

        /// <summary>
        /// The lock keeps a second call from running a generation while another is still running or
        /// joining its workers.
        /// </summary>
        void WriteStockData()
        {
            lock (FeedLifecycleGate)
            {
                RunStockData();
            }
        }

        /// <summary>
        /// Each pass of the outer loop is one generation. A `continue` inside the try still runs
        /// the finally block, which joins the workers, and then starts a new generation if still
        /// logged in. `break` and the return after a generation without a folder change end the
        /// feed.
        /// </summary>
        void RunStockData()
        {
            while (checksum != "")
            {
                // The incremented number tags this generation's log lines; WriteIntradayData logs
                // the shared field.
                int activeGeneration = Interlocked.Increment(ref generationNumber);
                generationStopped = false;
                changedPath = false;
                generationOutputRoot = SelectedOutputRoot();
                FeedLog.Info("generation.start", "generation=" + activeGeneration.ToString() + " root=" + generationOutputRoot);
                // Reset before any worker starts, so WriteIntradayData waits for this generation's
                // metaStockThread and not a signal left from the previous one.
                metaStockReady.Reset();

                // The cursors and accepted days are shared with the intraday worker; they can be
                // reset here only because the previous generation's workers were joined in its
                // finally block.
                lastIntradayDate = "000000";
                lastM1Date = "0000";
                lastEODDate = "000000";
                intradayDay = null;
                m1Day = null;

                try
                {
                    SetControlPropertyThreadSafe(statusLB, "Text", STT_UPDATING_COMPANY_NAME);
                    companies = getAllCompany();
                    if (companies == null || companies.Count == 0)
                    {
                        throw new InvalidDataException("No companies received; existing data retained.");
                    }
                    if (FeedCancelled())
                    {
                        continue;
                    }

                    Master.reset(ref companies);
                    dcPrices.Clear();
                    // Rows are ';'-separated with four '|' fields: symbol, integer date,
                    // invariant-culture close, and a fourth text field. Malformed rows are skipped
                    // quietly.
                    foreach (string row in DownloadString(URL_EOD_UPDATE).Split(';'))
                    {
                        string[] p = row.Trim().Split('|');
                        int date; float close;
                        if (p.Length == 4 && int.TryParse(p[1], out date) && float.TryParse(p[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out close))
                        {
                            dcPrices[p[0]] = new DCPrice(date, close, p[3]);
                        }
                    }
                    if (FeedCancelled())
                    {
                        continue;
                    }

                    // Cloned tables give the amiThread a snapshot, so later changes to the shared
                    // tables do not reach it during this generation.
                    Hashtable[] metadata = {hashStockBookValuePerShare.Clone() as Hashtable,
                                            hashStockEPS.Clone() as Hashtable,
                                            hashStockEPSEstCurrentYear.Clone() as Hashtable,
                                            hashStockEPSEstNextQuarter.Clone() as Hashtable,
                                            hashStockEPSEstNextYear.Clone() as Hashtable,
                                            hashStockExchange.Clone() as Hashtable,
                                            hashStockForwardEPS.Clone() as Hashtable,
                                            hashStockIcb.Clone() as Hashtable,
                                            hashStockName.Clone() as Hashtable,
                                            hashStockProfitMargin.Clone() as Hashtable,
                                            hashStockReturnOnAssets.Clone() as Hashtable,
                                            hashStockReturnOnEquity.Clone() as Hashtable };
                    amiThread = new Thread(() => WriteAmiData(metadata, FeedCancelled)) { IsBackground = true };
                    amiThread.Start();
                    // The finally block sets metaStockReady even when WriteMetaStockData throws,
                    // so the two waits on it cannot block forever.
                    metaStockThread = new Thread(() => { try { WriteMetaStockData(); } finally { metaStockReady.Set(); } }) { IsBackground = true };
                    metaStockThread.Start();
                    intradayThread = new Thread(WriteIntradayData) { IsBackground = true };
                    intradayThread.Start();
                    string folder = Path.Combine(generationOutputRoot, "AmiBroker");
                    XMaster.writeXMaster(ref companies, folder);
                    SetControlPropertyThreadSafe(statusLB, "Text", STT_UPDATING_HISTORY_PRICE);
                    // On failure a folder change starts a new generation; any other cause leaves
                    // the outer loop, and the finally block still stops the workers.
                    if (!updateHistoryPrice(ref companies, folder))
                    {
                        if (changedPath)
                        {
                            continue;
                        }
                        break;
                    }

                    // The break only leaves this wait; the realtime loop below then sees
                    // FeedCancelled as true and is skipped.
                    while (!metaStockReady.WaitOne(100))
                    {
                        if (FeedCancelled())
                        {
                            break;
                        }
                    }
                    DateTime currentDay = MarketDay();
                    while (!FeedCancelled())
                    {
                        DateTime cycleDay = MarketDay();
                        if (cycleDay != currentDay)
                        {
                            // A new market day resets the end-of-day cursor, as WriteIntradayData
                            // does for its own cursors.
                            lastEODDate = "000000";
                            currentDay = cycleDay;
                        }
                        updateRealtimePrice(ref companies, folder);
                        SetControlPropertyThreadSafe(statusLB, "Text", STT_UPDATING_REALTIME_PRICE + " " + DateTime.Now.ToString("HH:mm"));
                        Thread.Sleep(1000);
                    }
                }
                catch (Exception ex)
                {
                    FeedLog.Error("worker.failed", ex, "worker=eod generation=" + activeGeneration.ToString());
                    // After a folder change the error belongs to the generation being replaced, so
                    // the status text is left for the next one.
                    if (!changedPath)
                    {
                        SetControlPropertyThreadSafe(statusLB, "Text", "Cập nhật tạm dừng do lỗi; dữ liệu cũ được giữ lại.");
                    }
                }
                finally
                {
                    FeedLog.Info("generation.stopping", "generation=" + activeGeneration.ToString() + " folderChanged=" + changedPath.ToString() + " loggedOut=" + (checksum == "").ToString());
                    // Stopping is signalled before the joins, so the workers leave their loops and
                    // all three joins can return before the next generation reuses the shared fields.
                    generationStopped = true;
                    if (intradayThread != null) intradayThread.Join();
                    if (metaStockThread != null) metaStockThread.Join();
                    if (amiThread != null) amiThread.Join();
                    // Cleared so the next generation's finally block does not join threads that
                    // already ended.
                    intradayThread = null;
                    metaStockThread = null;
                    amiThread = null;
                    FeedLog.Info("generation.stopped", "generation=" + activeGeneration.ToString());
                }

                // Reached when the generation ended through an exception or cancellation without a
                // folder change; such a failure ends the feed and is not retried.
                if (!changedPath)
                {
                    return;
                }
            }
        }

        void setStatusCompany(string company)
        {
            SetControlPropertyThreadSafe(statusLB, "Text", STT_UPDATING_PROGRESS + company);
        }

        void setStatusCompanyDC(String company)
        {
            SetControlPropertyThreadSafe(statusLB, "Text", STT_UPDATING_DC__PROGRESS + company);
        }


        /// <summary>
        /// Off the UI thread, calls itself again through Invoke, which runs it on the UI thread and
        /// blocks the caller until it returns. On the UI thread it sets the named property by
        /// reflection, so an unknown name fails only at run time.
        /// </summary>
        public static void SetControlPropertyThreadSafe(Control control, string propertyName, object propertyValue)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(new SetControlPropertyThreadSafeDelegate(SetControlPropertyThreadSafe), new object[] { control, propertyName, propertyValue });
            }
            else
            {
                control.GetType().InvokeMember(propertyName, System.Reflection.BindingFlags.SetProperty, null, control, new object[] { propertyValue });
            }
        }


        private void DataFeedForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Application.Exit();
        }





        private void CloseBT_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.Application.Exit();
        }



        private void selectBT_Click(object sender, EventArgs e)
        {
            using (var result = new FolderBrowserDialog())
            {
                if (result.ShowDialog() == DialogResult.OK)
                {
                    // Choosing the same folder again changes nothing. changedPath is raised only
                    // when startThread is set, which makes FeedCancelled true and lets
                    // RunStockData restart with the new root.
                    if (folderPathTextBox.Text != result.SelectedPath)
                    {
                        folderPathTextBox.Text = result.SelectedPath;
                        setSavePath(folderPathTextBox.Text);
                        FILE_LOG = folderPathTextBox.Text + "\\\\log.data";
                        FeedLog.Configure(FILE_LOG);
                        if(startThread != null)
                        {
                            changedPath = true;
                        }
                    }
                }
            }
        }

        private void chatBT_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://feed-vendor.example/");
        }

        private void askBT_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://feed-vendor.example/");
        }


        private void minimizeBT_Click(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }

        private void startButton_MouseHover(object sender, EventArgs e)
        {
            startButton.BackgroundImage = global::RenneBex.Properties.Resources.design_mainform_startBT_select;
        }

        private void startButton_MouseLeave(object sender, EventArgs e)
        {
            startButton.BackgroundImage = global::RenneBex.Properties.Resources.design_mainform_startBT;
        }

        /// <summary>
        /// Minimizing hides the form and shows the tray icon with a balloon; restoring to normal
        /// hides the icon again.
        /// </summary>
        private void DataFeedForm_Resize(object sender, EventArgs e)
        {
            notifyIcon.BalloonTipTitle = "WELRERIX Live Data";
            notifyIcon.BalloonTipText = "Bạn có thể bật lại WELRERIX  Live Data từ khay hệ thống";

            if (FormWindowState.Minimized == this.WindowState)
            {
                notifyIcon.Visible = true;
                notifyIcon.ShowBalloonTip(500);
                this.Hide();
            }
            else if (FormWindowState.Normal == this.WindowState)
            {
                notifyIcon.Visible = false;
            }
        }

        private void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.Show();
            this.WindowState = FormWindowState.Normal;
        }

        private void folderPathTextBox_MouseHover(object sender, EventArgs e)
        {
            toolTip1.AutoPopDelay = 5000;
            toolTip1.InitialDelay = 1000;
            toolTip1.ReshowDelay = 500;
            // Force the ToolTip text to be displayed whether or not the form is active.
            toolTip1.ShowAlways = true;
            toolTip1.SetToolTip(this.folderPathTextBox, this.folderPathTextBox.Text);
        }

        private void logoutBt_Click(object sender, EventArgs e)
        {
            // Clearing checksum makes FeedCancelled true for all workers and ends RunStockData's
            // outer loop.
            checksum = "";
            parentForm.backToParentForm("");
        }

        private void pluginBT_Click(object sender, EventArgs e)
        {
            InstallExtensionForm installExtensionForm = new InstallExtensionForm();
            installExtensionForm.Show();
        }

        private void amiBt_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://feed-vendor.example/AmiBroker_bundle.zip");
        }

        private void button1_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://feed-vendor.example/");
        }



        /// <summary>
        /// Writes intraday or M1 candles for one company as a single unit. The company object is
        /// the lock shared with writeDATMetaStockIntraday. Its offsets and last times, together
        /// with both global cursors, are saved first, and on any exception they are restored before
        /// the exception is rethrown, so a failed write never leaves the in-memory state ahead of
        /// the file.
        /// </summary>
        public void writeDAT(ref Company company, string folderPath, string currentDateStr, string[] intradayDatas = null, string[] m1Datas = null)
        {
            lock (company)
            {
                long intradayOffset = company.intradayOffset;
                long m1Offset = company.m1Offset;
                string lastIntradayTime = company.lastTimeIntraday;
                string lastM1Time = company.lastTimeM1;
                string lastIntradayGlobal = lastIntradayDate;
                string lastM1Global = lastM1Date;
                try
                {
                    WriteDatCore(ref company, folderPath, currentDateStr, intradayDatas, m1Datas);
                }
                catch
                {
                    company.intradayOffset = intradayOffset;
                    company.m1Offset = m1Offset;
                    company.lastTimeIntraday = lastIntradayTime;
                    company.lastTimeM1 = lastM1Time;
                    lastIntradayDate = lastIntradayGlobal;
                    lastM1Date = lastM1Global;
                    throw;
                }
            }
        }

        /// <summary>
        /// The file number is checked against 1 to 255 before any write. When both arrays are null
        /// the intraday file is restored from the downloaded history snapshot instead of appended.
        /// </summary>
        private void WriteDatCore(ref Company company, string folderPath, string currentDateStr,
            string[] intradayDatas, string[] m1Datas)
        {
            string outputPath = Path.Combine(folderPath, "intraday", company.intradayPath, "F" + company.intradayFileNumber + ".DAT");
            string m1Path = Path.Combine(folderPath, "m1", company.intradayPath, "F" + company.intradayFileNumber + ".DAT");
            if (company.intradayFileNumber < 1 || company.intradayFileNumber > 255)
            {
                throw new InvalidDataException("Missing or invalid MASTER file number.");
            }

            // Both lists are built first, so a parse error throws before either file is modified.
            List<byte[]> intradayRecords = PriceHistory.Intraday(currentDateStr, intradayDatas);
            List<byte[]> m1Records = PriceHistory.M1(currentDateStr, m1Datas);
            if (intradayDatas == null && m1Datas == null)
            {
                if (!reDownloadIntraday(ref company, folderPath))
                {
                    throw new IOException("Intraday snapshot could not be restored for " + company.symbol);
                }
                return;
            }
            // Each stream is upserted into its own F<number>.DAT file and its MASTER entry is
            // refreshed, and the returned length and last time become the new in-memory offset and
            // cursor.
            if (intradayRecords.Count > 0)
            {
                PriceFileResult result = PriceHistory.Upsert(outputPath, 4, true, intradayRecords);
                PriceHistory.Master(Path.Combine(Path.GetDirectoryName(outputPath), "MASTER"), company.symbol, result, 4);
                company.intradayOffset = result.Length;
                // Intraday last times are kept as six digits: a LastTime of 93500 becomes
                // "093500".
                company.lastTimeIntraday = result.LastTime.ToString("D6", System.Globalization.CultureInfo.InvariantCulture);
            }
            if (m1Records.Count > 0)
            {
                PriceFileResult result = PriceHistory.Upsert(m1Path, 7, true, m1Records);
                PriceHistory.Master(Path.Combine(Path.GetDirectoryName(m1Path), "MASTER"), company.symbol, result, 7);
                company.m1Offset = result.Length;
                // M1 keeps four digits after dropping the last two: 93500 becomes 935, then
                // "0935", matching the width of the M1 cursor.
                company.lastTimeM1 = (result.LastTime / 100).ToString("D4", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Mirrors the intraday upsert into the company's second intraday file; it does nothing
        /// when no path is set or there are no candles.
        /// </summary>
        public void writeDATMetaStockIntraday(ref Company company, string currentDateStr, string[] intradayDatas = null)
        {
            if (string.IsNullOrEmpty(company.intradayMetastockPath) ||
                intradayDatas == null || intradayDatas.Length == 0)
            {
                return;
            }
            lock (company)
            {
                PriceFileResult result = PriceHistory.Upsert(company.intradayMetastockPath, 4, true, PriceHistory.Intraday(currentDateStr, intradayDatas));
                PriceHistory.Master(Path.Combine(Path.GetDirectoryName(company.intradayMetastockPath), "MASTER"), company.symbol, result, 4);
                company.intradayMetastockOffset = result.Length;
                company.lastTimeMetastockIntraday = result.LastTime.ToString(
                    "D6", System.Globalization.CultureInfo.InvariantCulture);
            }
        }


        /// <summary>
        /// Replaces the live intraday file with the company's downloaded history snapshot and
        /// resets its cursor to zero so the next realtime poll refills the day. Returns false, with
        /// the existing file left as it is, when the snapshot is missing or the restore throws.
        /// </summary>
        private bool reDownloadIntraday(ref Company company, string folderPath)
        {
            try
            {
                string tempPath = DataFileIO.HistorySource(Path.Combine(folderPath, "temp", "intraday"), company.symbol, ".DAT");
                string outputPath = Path.Combine(folderPath, "intraday", company.intradayPath, "F" + company.intradayFileNumber + ".DAT");
                if (!File.Exists(tempPath))
                {
                    FeedLog.Warn("history.missing", "symbol=" + company.symbol + " source=" + tempPath + " existing price file retained");
                    return false;
                }
                PriceFileResult result = PriceHistory.Restore(tempPath, outputPath, 4, true);
                PriceHistory.Master(Path.Combine(Path.GetDirectoryName(outputPath), "MASTER"), company.symbol, result, 4);
                company.intradayOffset = result.Length;
                company.lastTimeIntraday = "000000";
                return true;
            }
            catch (Exception e1)
            {
                FeedLog.Error("history.restore.failed", e1, "stream=Intraday symbol=" + company.symbol);
                // Retain current complete file rather than truncating a live file.
                return false;
            }
        }

        /// <summary>
        /// Returns the last numberOfBytes of the file. If the file is shorter, Seek throws and the
        /// exception is swallowed, so the caller gets an all-zero buffer of the requested size.
        /// </summary>
        public byte[] readLastBytesFromFiles(string filename, int numberOfBytes)
        {
            using (BinaryReader reader = new BinaryReader(DataFileIO.OpenRead(filename)))
            {
                byte[] data = new byte[numberOfBytes];

                try
                {
                    reader.BaseStream.Seek(-numberOfBytes, SeekOrigin.End);
                    reader.Read(data, 0, numberOfBytes);
                }
                catch (Exception)
                {
                    // Empty file or truncated snapshot.
                }
                return data;
            }
        }

        /// <summary>
        /// Bytes past the end of the file stay zero, because Read returns fewer bytes than
        /// requested rather than throwing.
        /// </summary>
        public byte[] readBytesFromFiles(string filename, int numberOfBytes, int offset)
        {
            using (BinaryReader reader = new BinaryReader(DataFileIO.OpenRead(filename)))
            {
                byte[] data = new byte[numberOfBytes];

                reader.BaseStream.Seek(offset, SeekOrigin.Begin);
                reader.Read(data, 0, numberOfBytes);

                return data;
            }
        }

        /// <summary>
        /// BinaryReader decodes with its default UTF-8 encoding, so the count is in characters, not
        /// bytes, and the array is shorter if the file ends first.
        /// </summary>
        public char[] readCharsFromFiles(string filename, int numberOfBytes, int offset)
        {
            using (BinaryReader reader = new BinaryReader(DataFileIO.OpenRead(filename)))
            {
                reader.BaseStream.Seek(offset, SeekOrigin.Begin);
                char[] data = reader.ReadChars(numberOfBytes);
                return data;
            }
        }

        /// <summary>
        /// A null or empty path or null data is ignored. An IOException is logged and rethrown,
        /// while other exceptions propagate without being logged.
        /// </summary>
        public void SaveBytesToFile(string filename, long offset, byte[] bytesToWrite)
        {
            if (string.IsNullOrEmpty(filename) || bytesToWrite == null
                )
            {
                return;
            }
            try
            {
                DataFileIO.Write(filename, offset, bytesToWrite);
            }
            catch (IOException e1)
            {
                logToFile("SaveBytesToFile", e1.Message, true);
                throw;
            }
        }
	}
}
