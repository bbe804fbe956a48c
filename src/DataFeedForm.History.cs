/*
 * Keeps local price history files in step with a remote feed and tells running chart processes
 * when they change. updateHistoryPrice compares each local end-of-day file with the latest prices
 * in dcPrices. It then either downloads a full archive or refetches single files, and rewrites the
 * XMASTER entries. The M1 and intraday updaters download an archive into temp and replay it symbol
 * by symbol through ImportHistory. updateRealtimePrice fetches one end-of-day batch from the
 * lastEODDate cursor; ApplyEodBatch advances that cursor only when every matched symbol was
 * written, and it and ImportHistory lock each Company while writing its files.
 */
using RenneBex.encrypt;
using RenneBex.io;
using RenneBex.objects;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Threading;
using System.Windows.Forms;


namespace RenneBex
{
    public partial class DataFeedForm : Form
    {
        /// <summary>
        /// Builds the string by drawing length characters independently from the 36 upper-case
        /// letters and digits, using the shared random field; a length of 0 gives an empty string.
        /// </summary>
        public string RandomString(int length)
        {
            return new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", length)
              .Select(s => s[random.Next(s.Length)]).ToArray());
        }
        /// <summary>
        /// The caller gets no result. Cancellation and failures are both absorbed here, and only
        /// failures are logged, so an absent file at save_path is the only sign of either.
        /// </summary>
        public void downloadFile(string url, string save_path)
        {
            try
            {
                FeedTransfer.GetFile(url, save_path, null, FeedCancelled);
            }
            catch (OperationCanceledException)
            {
                // Cancelled: return quietly without logging.
            }
            catch (Exception e)
            {
                logToFile("DOWNLOAD", e.Message, true);
            }
        }

        /// <summary>
        /// Returns true only when the archive was fetched into tempFolder. On cancellation or
        /// failure it returns false, so callers can keep the existing history files. The intraday
        /// flag only chooses which status label receives progress and error text.
        /// </summary>
        private bool DownloadHistoryArchive(string url, string tempFolder, string kind, bool intraday)
        {
            Label status = intraday ? sttIntradayLb : statusLB;
            try
            {
                FeedTransfer.GetArchive(
                    url, tempFolder, kind,
                    progress => SetControlPropertyThreadSafe(status, "Text", kind.ToUpperInvariant() + ": " + progress),
                    FeedCancelled);
                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception e)
            {
                // The status text that follows tells the user the old data was kept and a restart
                // retries the download.
                FeedLog.Error("archive.failed", e, "kind=" + kind);
                SetControlPropertyThreadSafe(status, "Text",
                    "Không tải được " + kind.ToUpperInvariant()
                    + ". Dữ liệu cũ được giữ lại; khởi động lại để thử lại.");
                return false;
            }
        }
        /// <summary>
        /// Returns false only when cancelled or when the full archive download fails; otherwise it
        /// returns true even if single companies failed, because those errors are logged and
        /// skipped.
        /// </summary>
        public bool updateHistoryPrice(ref List<Company> companies, string folderPath)
            {

            // The temp folder is used both as the full-archive target and, under eod-refresh, for
            // single-file refetches.
            string base_path = String.Format("{0}/temp/", folderPath);
            Directory.CreateDirectory(base_path);
            SetControlPropertyThreadSafe(statusLB, "Text", STT_DOWNLOADING_PROGRESS);
            // c counts companies whose local file already matches the feed, and the ratio computed
            // after the loop is based on it.
            float c = 0;
            List<string> cWrong = new List<string>();
            List<float> priceWrong = new List<float>();
            List<float> priceWrong2 = new List<float>();

            foreach (Company item in companies)
            {
                if (FeedCancelled()) return false;
                if (dcPrices.ContainsKey(item.symbol))
                {
                    DCPrice priceVN = (DCPrice)dcPrices[item.symbol];
                    string filePath = String.Format("{0}/F{1}.MWD", folderPath, item.eodfileNumber);
                    // The path is stored on the price entry here so the refetch pass below can
                    // reuse it without rebuilding it.
                    priceVN.eodFilePath = filePath;
                    if (File.Exists(filePath))
                    {
                        long fileLength = new FileInfo(filePath).Length;
                        int date = 0;
                        float price = 0, price2 = 0;
                        // The file is read as 28-byte records and must hold at least two. The date
                        // is read from the start of the last record and the price 16 bytes into
                        // it.
                        if (fileLength >= 56 && fileLength % 28 == 0)
                        {
                            date = (int)CommonFunction.ConvertMbf4ToFloat(CommonFunction.readBytesFromFiles(filePath, 4, (int)(fileLength - 28)), 11);
                            price = CommonFunction.ConvertMbf4ToFloat(CommonFunction.readBytesFromFiles(filePath, 4, (int)(fileLength - 12)), 12, item.symbol);
                            // A company counts as matching only when the stored date plus 19000000
                            // equals the feed date and both closes agree after rounding to
                            // hundredths, for example 12.345 and 12.35 both give 1235.
                            if (date + 19000000 == priceVN.date)
                            {
                                if ((int)Math.Round(price * 100) == (int)Math.Round(priceVN.close * 100))
                                {
                                    c++;
                                    priceVN.balance = true;
                                }
                                else
                                {
                                    cWrong.Add(item.symbol);
                                    priceWrong.Add((int)Math.Round(price * 100));
                                    priceWrong2.Add((int)Math.Round(priceVN.close * 100));
                                }
                            }
                            else
                            {// kiem tra gia bi thieu ngay tren VIX va coi nhu file gia chua kip cap nhat NAV ...
                                // If the last record has a different date, the record before it is
                                // tried, so a file whose final row the feed has not yet picked up
                                // can still match.
                                if (fileLength >= 56)
                                {
                                    date = (int)CommonFunction.ConvertMbf4ToFloat(CommonFunction.readBytesFromFiles(filePath, 4, (int)(fileLength - 28 - 28)), 13);
                                    price2 = CommonFunction.ConvertMbf4ToFloat(CommonFunction.readBytesFromFiles(filePath, 4, (int)(fileLength - 12 - 28)), 14);
                                    if (date + 19000000 == priceVN.date)
                                    {
                                        // Rounding precision follows the decimals printed in the
                                        // feed close. For example, "12.35" gives dotLength 2 and n
                                        // 100, so a stored 12.349 rounds to 1235 and matches.
                                        int dotLength = 0;
                                        if (priceVN.close.ToString(System.Globalization.CultureInfo.InvariantCulture).Contains("."))
                                        {
                                            dotLength = priceVN.close.ToString(System.Globalization.CultureInfo.InvariantCulture).Length - priceVN.close.ToString(System.Globalization.CultureInfo.InvariantCulture).IndexOf(".") - 1;
                                        }
                                        int n = (int)Math.Pow(10, dotLength);
                                        if ((int)Math.Round(n * price2) == (int)Math.Round(n * priceVN.close))
                                        {
                                            c++;
                                            priceVN.balance = true;
                                        }
                                        else
                                        {
                                            cWrong.Add(item.symbol);
                                            priceWrong.Add((int)Math.Round(price * 100));
                                            priceWrong2.Add((int)Math.Round(priceVN.close * 100));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // This is the percentage of feed symbols that matched; 80 matches out of 100 symbols
            // gives 80. No feed symbols gives 0, which forces the full download.
            float ratio = dcPrices.Keys.Count == 0 ? 0 : 100f * c / dcPrices.Keys.Count;
            if (ratio < RATIO_REDOWNLOAD)
            {
                if (!DownloadHistoryArchive(EOD_ZIP_URL, base_path, "eod", false))
                    return false;   // transactional: keep old history intact
            }
            else
            {
                for (int i = 0; i < companies.Count; i++)
                {
                    if (FeedCancelled()) return false;
                    if (dcPrices.Contains(companies[i].symbol))
                    {
                        DCPrice priceVN = (DCPrice)dcPrices[companies[i].symbol];

                        // A single file is refetched when it is missing, or when it exists under a
                        // known path but did not match. The GetFile validator checks the download
                        // before Restore overwrites the local file.
                        if (!File.Exists(priceVN.eodFilePath) || (!priceVN.balance && priceVN.eodFilePath != ""))
                        {
                            setStatusCompanyDC(companies[i].symbol + " " + (i + 1).ToString() + "/" + companies.Count.ToString());
                            string rebuild = DataFileIO.HistorySource(Path.Combine(base_path, "eod-refresh"), companies[i].symbol, ".MWD");
                            FeedTransfer.GetFile(priceVN.filePathUrl, rebuild,
                                file => PriceHistory.ValidateSnapshot(file, 7, false), FeedCancelled);
                            PriceHistory.Restore(rebuild, priceVN.eodFilePath, 7, false);
                        }
                    }
                }
            }

            // This pass runs in both branches. Files are restored from the archive only after a
            // full download, and every existing file then goes through Upsert with no new rows so
            // its XMASTER entry is rewritten.
            for (int i = 0; i < companies.Count; i++)
            {
                if (FeedCancelled()) return false;
                try
                {
                    Company item = companies[i];
                    setStatusCompany(item.symbol + " " + (i + 1).ToString() + "/" + companies.Count.ToString());
                    string metastockPath = Path.Combine(folderPath, "F" + item.eodfileNumber + ".MWD");
                    string source = DataFileIO.HistorySource(Path.Combine(base_path, "eod"), item.symbol, ".MWD");
                    // An archive without this symbol leaves the existing local file untouched.
                    if (ratio < RATIO_REDOWNLOAD && File.Exists(source))
                        PriceHistory.Restore(source, metastockPath, 7, false);
                    if (File.Exists(metastockPath))
                    {
                        PriceFileResult eod = PriceHistory.Upsert(metastockPath, 7, false, new List<byte[]>());
                        PriceHistory.XMaster(Path.Combine(folderPath, "XMASTER"), item.symbol, eod);
                    }
                }
                catch (Exception e)
                {
                    // One failing company is logged and skipped so the rest of the list is still
                    // processed.
                    logToFile("updateHistoryPrice", e.Message, true);
                }
            }
            return true;
        }

        /// <summary>
        /// Symbols absent from the downloaded snapshot count as Missing and are not touched. A
        /// cancel throws OperationCanceledException, which propagates through both public updaters
        /// because neither catches it.
        /// </summary>
        private HistoryImportResult ImportHistory(List<Company> feedCompanies, string folder, bool minute)
        {
            string kind = minute ? "m1" : "intraday";
            HistoryImportResult result = new HistoryImportResult();
            Stopwatch elapsed = Stopwatch.StartNew();
            foreach (Company candidate in feedCompanies)
            {
                if (FeedCancelled()) throw new OperationCanceledException();
                // A foreach iteration variable cannot be passed by ref, so the reference is copied
                // into a local first.
                Company company = candidate;
                string source = DataFileIO.HistorySource(Path.Combine(folder, "temp", kind), company.symbol, ".DAT");
                if (!File.Exists(source))
                {
                    result.Missing++;
                    continue;
                }
                bool ok;
                lock (company)
                {
                    ok = minute
                        ? ReloadM1Core(ref company, folder)
                        : reDownloadIntraday(ref company, folder);
                }
                if (ok) result.Imported++; else result.Failed++;
                // Progress is shown each time the count of imported plus failed symbols reaches a
                // multiple of 25. Missing symbols do not advance this count.
                if (sttIntradayLb != null && (result.Imported + result.Failed) % 25 == 0)
                    SetControlPropertyThreadSafe(sttIntradayLb, "Text",
                        kind.ToUpperInvariant() + ": nhập " + result.Imported + ", lỗi " + result.Failed);
            }
            string summary = "stream=" + kind + " imported=" + result.Imported
                + " absentFromSnapshot=" + result.Missing + " failed=" + result.Failed
                + " elapsedMs=" + elapsed.ElapsedMilliseconds;
            if (result.Failed > 0) FeedLog.Warn("history.import.completed", summary);
            else FeedLog.Info("history.import.completed", summary);
            return result;
        }

        /// <summary>Download the M1 snapshot, restore every symbol file from it, then notify once.</summary>
        public void updateHistoryM1Price(ref List<Company> companies, string folderPath)
        {
            // If the download fails or is cancelled, the ready flag stays unchanged and nothing is
            // imported or notified.
            if (!DownloadHistoryArchive(M1_ZIP_URL, Path.Combine(folderPath, "temp"), "m1", true))
                return;
            historyM1Ready = true;
            // The import counts are not checked here, so processes are notified even if some
            // symbols failed.
            ImportHistory(companies, folderPath, true);
            NotifyBroker();
        }

        private bool reDownloadM1(ref Company company, string folderPath)
        {
            // Locks on its own for callers outside ImportHistory, which takes the same lock itself
            // and calls ReloadM1Core directly.
            lock (company) return ReloadM1Core(ref company, folderPath);
        }
        /// <summary>
        /// The source is the symbol's file in temp/m1 and the target is under m1 and the company's
        /// intraday path. Returns false on a missing source or any exception, and the company
        /// fields are updated only after a successful restore.
        /// </summary>
        private bool ReloadM1Core(ref Company company, string folderPath)
        {
            try
            {
                string source = DataFileIO.HistorySource(
                    Path.Combine(folderPath, "temp", "m1"), company.symbol, ".DAT");
                string outputPath = Path.Combine(folderPath, "m1",
                    company.intradayPath, "F" + company.intradayFileNumber + ".DAT");
                if (!File.Exists(source))
                {   // Transactional replay: never truncate an existing minute file.
                    FeedLog.Warn("history.missing", "symbol=" + company.symbol + " source=" + source + " existing price file retained");
                    return false;
                }
                PriceFileResult restored = PriceHistory.Restore(source, outputPath, 7, true);
                PriceHistory.Master(Path.Combine(Path.GetDirectoryName(outputPath), "MASTER"),
                    company.symbol, restored, 7);
                // The offset becomes the restored file length and the last minute resets to
                // "0000", so later minute updates continue after the restored data.
                company.m1Offset = restored.Length;
                company.lastTimeM1 = "0000";
                return true;
            }
            catch (Exception e)
            {
                FeedLog.Error("history.restore.failed", e, "stream=M1 symbol=" + company.symbol);
                return false;
            }
        }

        /// <summary>Download the intraday snapshot, restore every symbol file from it, then notify once.</summary>
        public void updateHistoryIntradayPrice(ref List<Company> companies, string folderPath)
        {
            // As with M1, a failed or cancelled download returns before the ready flag is set.
            if (!DownloadHistoryArchive(INTRADAY_ZIP_URL, Path.Combine(folderPath, "temp"), "intraday", true))
                return;
            historyIntradayReady = true;
            ImportHistory(companies, folderPath, false);
            NotifyBroker();
        }

        private static DateTime MarketDay()
        {
            return PriceHistory.MarketDay();
        }

        /// <summary>
        /// The batch date comes from the JSON, or from fallbackDate formatted as yyyyMMdd when the
        /// JSON has none. A missing data or next field throws, and so does any symbol error, and in
        /// each case lastEODDate stays unchanged.
        /// </summary>
        private void ApplyEodBatch(JObject root, List<Company> feedCompanies, string folderPath, DateTime fallbackDate)
        {
            string date = root["date"] == null
                ? fallbackDate.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture)
                : root["date"].ToString();
            List<EODItem> data = root["data"].ToObject<List<EODItem>>();
            // Every row goes through PriceHistory.Eod once here, including rows whose symbol has
            // no matching company.
            foreach (EODItem item in data)
                PriceHistory.Eod(date, item);
            bool anyError = false;
            foreach (EODItem item in data)
            {
                // The two index symbols are renamed to the names used in the company list. Only
                // the company symbol is trimmed before comparing, and rows with no match are
                // skipped without error.
                string name = item.symbol == "HNXINDEX" ? "HNX" : item.symbol == "UPINDEX" ? "UPCOM" : item.symbol;
                Company product = feedCompanies.FirstOrDefault(c => c.symbol.Trim() == name);
                if (product != null)
                {
                    try
                    {
                        lock (product)
                        {
                            List<byte[]> snapshot = PriceHistory.Eod(date, item);
                            // This second file is written only when a path is set, and that
                            // happens before the file-number check below. An exception from that
                            // check leaves this file already updated.
                            if (!string.IsNullOrEmpty(product.eodMetastockPath))
                            {
                                PriceFileResult metastock = PriceHistory.Upsert(product.eodMetastockPath, 7, false, snapshot);
                                PriceHistory.Master(Path.Combine(Path.GetDirectoryName(product.eodMetastockPath), "MASTER"), product.symbol, metastock, 7);
                            }
                            if (product.eodfileNumber < 0) throw new InvalidDataException("Missing EOD file number.");
                            PriceFileResult eod = PriceHistory.Upsert(Path.Combine(folderPath, "F" + product.eodfileNumber + ".MWD"), 7, false, snapshot);
                            PriceHistory.XMaster(Path.Combine(folderPath, "XMASTER"), product.symbol, eod);
                        }
                    }
                    catch (Exception e)
                    {
                        anyError = true;
                        FeedLog.Error("feed.symbol.failed", e, "stream=EOD symbol=" + product.symbol + " file=" + product.eodfileNumber + " date=" + date);
                    }
                }
            }
            // Advance the vendor cursor only after every valid row updated. An
            // invalid symbol remains in the next batch instead of silently
            // disappearing from both the file and the endpoint.
            if (anyError)
                throw new IOException("EOD batch incomplete; request cursor retained for replay.");
            // The next request starts from the cursor returned by this batch.
            lastEODDate = root["next"].ToString();
        }

        private void NotifyBroker()
        {
            // Notify every running Broker or AmiBroker instance.
            foreach (Process process in Process.GetProcessesByName("Broker").Concat(Process.GetProcessesByName("AmiBroker")))
            {
                using (process)
                {
                    try
                    {
                        // MainWindowHandle is zero when a process has no main window, so those
                        // processes get no message.
                        IntPtr window = process.MainWindowHandle;
                        if (window != IntPtr.Zero)
                        {
                            NativeMethod.PostMessage(window, 14024u, IntPtr.Zero, IntPtr.Zero);
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        continue;
                    }
                    catch (Win32Exception)
                    {
                        continue;
                    }
                }
            }
        }
        public void updateRealtimePrice(ref List<Company> companies, string folderPath)
        {
            try
            {
                // The fallback date is taken before the request, so the batch is dated by the
                // market day at request time when the JSON has no date.
                DateTime fallbackDate = MarketDay();
                // The request URL includes the current cursor, so a failed batch is requested
                // again from the same point on the next call.
                JObject root = FeedTransfer.GetEod(string.Format(URL_EOD_REALTIME, lastEODDate), null, FeedCancelled);
                ApplyEodBatch(root, companies, folderPath, fallbackDate);
                // Processes are notified only after the whole batch was applied.
                NotifyBroker();
            }
            catch (OperationCanceledException)
            {
                // Cancelled: stop quietly.
            }
            catch (Exception e)
            {
                FeedLog.Error("feed.eod.failed", e, "cursor=" + lastEODDate);
                // Back off briefly before the next attempt.
                Thread.Sleep(1000);
            }
        }


        /// <summary>
        /// Adds the seconds to the Unix epoch in UTC and converts the result to local time; for
        /// example, 86400 gives one day after the epoch, shifted to the local zone.
        /// </summary>
        public DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dtDateTime;
        }

        private void label3_Click(object sender, EventArgs e)
        {
            // Opens the link with the system's default handler, the same link vipTB_Click opens.
            System.Diagnostics.Process.Start("https://vendor.example/post/cach-dang-ky-su-dung-va-gia-han-welrerix.html");
        }

        private void versionLB1_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://vendor.example/");
        }

        private void vipTB_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://vendor.example/post/cach-dang-ky-su-dung-va-gia-han-welrerix.html");
        }

        /// <summary>
        /// The designer-created components container is disposed only on an explicit dispose, not
        /// from a finalizer, before the base Form cleanup runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
