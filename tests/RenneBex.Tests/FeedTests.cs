/*
 * Runs the feed window end to end against Portal through the Feed helper. A first generation's
 * XMASTER records, EOD, intraday and M1 files must agree with each other and end on today's market
 * day; a second generation over the same folder must rewrite only a symbol whose stored history no
 * longer matches; a folder change mid-run must start a new generation there. XMasterRecords and
 * Today give the values the files are compared against.
 */
using System;
using System.IO;
using System.Linq;
using RenneBex.io;
using Xunit;

namespace RenneBex.Tests
{
    public class FeedTests
    {
        /// <summary>
        /// Kept in ordinal order because it is compared with the XMASTER symbols sorted by
        /// StringComparer.Ordinal; ^GOLD sorts last since '^' follows the capital letters.
        /// </summary>
        private static readonly string[] Symbols = { "ACB", "CFPT2401", "FPT", "HNX", "SHS", "VN30F1M", "VNINDEX", "^GOLD" };

        private static int Today
        {
            // A market day of 2024-03-15 gives 20240315, the integer form the XMASTER dates are
            // compared in.
            get { return int.Parse(PriceHistory.MarketDay().ToString("yyyyMMdd")); }
        }

        private static void WaitForRealtime(Feed feed)
        {
            // The status prefix alone is not enough; the m1/a MASTER file must also exist.
            Ui.Wait(() => feed.Status.StartsWith("ĐANG CẬP NHẬT GIÁ EOD TỨC THỜI")
                && File.Exists(Path.Combine(feed.Folder, "AmiBroker", "m1", "a", "MASTER")), 90, "the realtime loops");
        }

        /// <summary>The XMASTER record of each symbol: its file number and first and last dates.</summary>
        private static (string symbol, int number, int first, int last)[] XMasterRecords(string folder)
        {
            // Records are 150 bytes and the first 150 are skipped, so a 450-byte file yields
            // records at 150 and 300.
            byte[] x = File.ReadAllBytes(Path.Combine(folder, "XMASTER"));
            // The symbol is 15 ASCII bytes from offset 1, trimmed; the file number is the UInt16
            // at 65 and the first and last dates the Int32s at 80 and 108.
            return Enumerable.Range(1, x.Length / 150 - 1).Select(i => i * 150).Select(p => (
                System.Text.Encoding.ASCII.GetString(x, p + 1, 15).Trim(), (int)BitConverter.ToUInt16(x, p + 65),
                BitConverter.ToInt32(x, p + 80), BitConverter.ToInt32(x, p + 108))).ToArray();
        }

        [Fact]
        public void AGenerationWritesEodIntradayM1AndMetaStockFilesAndFollowsTheRealtimeFeeds()
        {
            Portal.Restart();
            using (Feed feed = new Feed())
            {
                feed.Click("startButton");
                WaitForRealtime(feed);
                string ami = Path.Combine(feed.Folder, "AmiBroker");

                var records = XMasterRecords(ami);
                Assert.Equal(Symbols, records.Select(r => r.symbol).OrderBy(s => s, StringComparer.Ordinal));
                // Waits until every symbol's F<number>.MWD holds six rows, today's included,
                // before dates are read.
                Ui.Wait(() => records.All(r => PriceHistory.Inspect(Path.Combine(ami, "F" + r.number + ".MWD"), 7, false).Count == 6), 20, "today's EOD rows");
                foreach (var r in XMasterRecords(ami))
                {
                    PriceFileResult eod = PriceHistory.Inspect(Path.Combine(ami, "F" + r.number + ".MWD"), 7, false);
                    Assert.Equal(Today, eod.LastDate);
                    // The XMASTER first and last dates must equal those of the price file they
                    // describe.
                    Assert.Equal((eod.FirstDate, eod.LastDate), (r.first, r.last));
                }

                RenneBex.objects.Company acb = Ui.Field<System.Collections.Generic.List<RenneBex.objects.Company>>(feed.Form, "companies").Single(c => c.symbol == "ACB");
                Assert.Equal("0", acb.stock_exchange_company_id);
                // AmiBroker cannot be started here; its writer logs that instead of failing silently.
                Assert.Contains(File.ReadLines(Path.Combine(feed.Folder, "log.data")), l => l.Contains("worker.failed") && l.Contains("worker=ami"));
                // The intraday file lives under intraday/<intradayPath> as
                // F<intradayFileNumber>.DAT, next to its own MASTER.
                string intraday = Path.Combine(ami, "intraday", acb.intradayPath, "F" + acb.intradayFileNumber + ".DAT");
                PriceFileResult ticks = PriceHistory.Inspect(intraday, 4, true);
                Assert.True(File.Exists(Path.Combine(ami, "intraday", acb.intradayPath, "MASTER")));
                Assert.True(ticks.FirstDate < Today && ticks.LastDate == Today, "intraday history and today's ticks");
                PriceFileResult minutes = PriceHistory.Inspect(Path.Combine(ami, "m1", acb.intradayPath, "F" + acb.intradayFileNumber + ".DAT"), 7, true);
                Assert.True(minutes.FirstDate < Today && minutes.LastDate == Today, "M1 history and today's candles");

                string cursor = Ui.Field<string>(feed.Form, "lastIntradayDate");
                // lastIntradayDate holds digits parsed as int; the test passes only once a later
                // value replaces the one captured above.
                Ui.Wait(() => int.Parse(Ui.Field<string>(feed.Form, "lastIntradayDate")) > int.Parse(cursor), 60, "the intraday cursor to move on");

                Assert.True(File.Exists(Path.Combine(feed.Folder, "MetaStock", "EOD", "MASTER")));
                Assert.Equal(Today, PriceHistory.Inspect(acb.eodMetastockPath, 7, false).LastDate);
                Assert.Equal(Today, PriceHistory.Inspect(acb.intradayMetastockPath, 4, true).LastDate);
            }
        }
    
        [Fact]
        public void ASecondGenerationRepairsOnlyTheSymbolWhoseFileNoLongerBalances()
        {
            string folder;
            using (Feed first = new Feed())
            {
                first.Click("startButton");
                WaitForRealtime(first);
                folder = first.Folder;
                Ui.Wait(() => XMasterRecords(Path.Combine(folder, "AmiBroker")).All(r => PriceHistory.Inspect(Path.Combine(folder, "AmiBroker", "F" + r.number + ".MWD"), 7, false).Count == 6), 20, "today's EOD rows");
            }
            string ami = Path.Combine(folder, "AmiBroker");
            var files = XMasterRecords(ami).ToDictionary(r => r.symbol, r => Path.Combine(ami, "F" + r.number + ".MWD"));
            // The close of FPT's last history row (the row before today's) differs from the portal's 135.1
            // in its decimals only, and the next generation runs under a culture with a decimal comma.
            byte[] fpt = File.ReadAllBytes(files["FPT"]);
            // With seven 28-byte records (196 bytes), 196 - 28 - 12 = 156 = 28*5 + 16, the same
            // byte the close is read back from below.
            Array.Copy(RenneBex.encrypt.CommonFunction.ConvertFloatToMbf4(135.2f), 0, fpt, fpt.Length - 28 - 12, 4);
            File.WriteAllBytes(files["FPT"], fpt);
            // The first 168 bytes, everything before the last record, are kept to prove the
            // untouched symbols' history stays byte-identical.
            var history = files.ToDictionary(f => f.Key, f => File.ReadAllBytes(f.Value).Take(28 * 6).ToArray());

            // Every thread that sets no culture of its own now formats with a decimal comma;
            // finally resets it so later tests run under the system culture.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("vi-VN");
            try
            {
                using (Feed second = new Feed(folder))
                {
                    second.Click("startButton");
                    WaitForRealtime(second);
                    Ui.Wait(() => PriceHistory.Inspect(files["FPT"], 7, false).Count == 6, 20, "today's FPT row");
                }
            }
            finally
            {
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null;
            }
            // Only FPT's file is staged in temp/eod-refresh, showing the other symbols were not
            // refreshed.
            Assert.Equal(new[] { "FPT.MWD" }, Directory.GetFiles(Path.Combine(ami, "temp", "eod-refresh")).Select(Path.GetFileName));
            float close = RenneBex.encrypt.CommonFunction.ConvertMbf4ToFloat(File.ReadAllBytes(files["FPT"]).Skip(28 * 5 + 16).Take(4).ToArray(), 12);
            // The repaired close matches the portal's 135.1 even though the refresh ran under
            // vi-VN.
            Assert.Equal(135.1f, close);
            foreach (var file in files.Where(f => f.Key != "FPT"))
            {
                Assert.Equal(history[file.Key], File.ReadAllBytes(file.Value).Take(28 * 6).ToArray());
            }
            // Across both generations log.data must hold exactly one kind=eod archive line.
            Assert.Single(File.ReadLines(Path.Combine(folder, "log.data")), l => l.Contains("archive.published | kind=eod"));
        }

        [Fact]
        public void ChoosingAnotherFolderWhileRunningStartsANewGenerationThereAndMovesTheLog()
        {
            using (Feed feed = new Feed())
            {
                feed.Click("startButton");
                WaitForRealtime(feed);
                string other = Path.Combine(Path.GetTempPath(), "rennebex-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(other);
                // The folder is queued for the next dialog before selectBT opens it.
                Ui.ChooseFolderInNextDialog(other);
                feed.Click("selectBT");

                Assert.Equal(other, Ui.Text(Ui.Control<System.Windows.Forms.TextBox>(feed.Form, "folderPathTextBox")));
                Ui.Wait(() => feed.Status.StartsWith("ĐANG CẬP NHẬT GIÁ EOD TỨC THỜI") && File.Exists(Path.Combine(other, "AmiBroker", "XMASTER")), 90, "a generation in the new folder");
                // The generation=2 line in the new folder's log.data shows the log followed the
                // generation there.
                Assert.Contains(File.ReadLines(Path.Combine(other, "log.data")), l => l.Contains("generation.start | generation=2"));
                // HKCU\IFTSAVEPATH, value SAVEPATHIFT, must now hold the new folder; the ""
                // default stands for a missing value.
                Assert.Equal(other, Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\IFTSAVEPATH", "SAVEPATHIFT", ""));
            }
        }
    }
}
