/*
 * These tests drive PriceHistory, which writes price files as fixed-size records with a header
 * record first, merges new rows into them, restores them from snapshots and stamps their date
 * range into MASTER and XMASTER directories. Rows come from PriceHistory.Eod, Intraday or M1,
 * which turn an EODItem or pipe-separated candle strings into records. Upsert returns a
 * PriceFileResult with the count, first and last date or time, and length, and that result feeds
 * Master and XMaster. The assertions read the written bytes back at fixed offsets to check layout,
 * ordering and header counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RenneBex.encrypt;
using RenneBex.io;
using RenneBex.objects;
using Xunit;

namespace RenneBex.Tests
{
    public class PriceHistoryTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test writes into its own unique temp
        /// folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "rennebex-ph-" + Guid.NewGuid().ToString("N"));

        private static EODItem Row(float close)
        {
            return new EODItem { symbol = "ACB", open = 24, high = 25, low = 23.5f, close = close, volume = 1000 };
        }

        /// <summary>
        /// Record 0 is the header, so data rows start at 1; the close field sits 16 bytes into each
        /// 28-byte record.
        /// </summary>
        private static float Close(string path, int record)
        {
            return CommonFunction.ConvertMbf4ToFloat(CommonFunction.readBytesFromFiles(path, 4, 28 * record + 16), 12);
        }

        [Fact]
        public void UpsertMergesReplacesTheSameDateOrTimeAndKeepsTheFileSorted()
        {
            // The first batch is given out of order (18th before 15th); the second replaces the
            // 15th and adds the 19th, so three sorted rows remain.
            string eod = Path.Combine(folder, "F259.MWD");
            PriceHistory.Upsert(eod, 7, false, PriceHistory.Eod("20240318", Row(24.5f)).Concat(PriceHistory.Eod("20240315", Row(24.1f))).ToList());
            PriceFileResult result = PriceHistory.Upsert(eod, 7, false, PriceHistory.Eod("20240315", Row(24.3f)).Concat(PriceHistory.Eod("20240319", Row(24.9f))).ToList());

            Assert.Equal(3, result.Count);
            Assert.Equal(20240315, result.FirstDate);
            Assert.Equal(20240319, result.LastDate);
            // The header takes one record, so three rows make 28 * 4 bytes, and header byte 2
            // holds 4, counting the header too.
            Assert.Equal(28 * 4, new FileInfo(eod).Length);
            Assert.Equal(4, File.ReadAllBytes(eod)[2]);
            Assert.Equal(new[] { 24.3f, 24.5f, 24.9f }, new[] { Close(eod, 1), Close(eod, 2), Close(eod, 3) });
            // An empty batch leaves the file as it is and still reports its three rows.
            Assert.Equal(3, PriceHistory.Upsert(eod, 7, false, new List<byte[]>()).Count);

            // Records are four bytes per field: a width of 7 gives 28-byte records and a width of
            // 4 gives 16-byte ones.
            string intraday = Path.Combine(folder, "F1.DAT");
            PriceHistory.Upsert(intraday, 4, true, PriceHistory.Intraday("20240315", new[] { "100000|24.6|200", "093000|24.5|100" }));
            // The 100000 candle repeats a time already stored, so it replaces that row; 093000 and
            // 100000 remain, plus the header, making 16 * 3 bytes.
            result = PriceHistory.Upsert(intraday, 4, true, PriceHistory.Intraday("20240315", new[] { "100000|24.7|300" }));
            Assert.Equal(2, result.Count);
            Assert.Equal(100000, result.LastTime);
            Assert.Equal(16 * 3, result.Length);

            // M1 candles carry HHmm times, so 0931 is stored as 93100.
            result = PriceHistory.Upsert(Path.Combine(folder, "F2.DAT"), 7, true, PriceHistory.M1("20240315", new[] { "0931|24.5|24.6|24.4|24.6|1500" }));
            Assert.Equal(93100, result.LastTime);
        }

        [Fact]
        public void RestoreRejectsAMalformedSnapshotAndLeavesTheLiveFileUntouched()
        {
            string live = Path.Combine(folder, "F259.MWD");
            PriceHistory.Upsert(live, 7, false, PriceHistory.Eod("20240315", Row(24.1f)));
            byte[] before = File.ReadAllBytes(live);

            string good = Path.Combine(folder, "good.MWD");
            PriceHistory.Upsert(good, 7, false, PriceHistory.Eod("20240315", Row(24.1f)).Concat(PriceHistory.Eod("20240318", Row(24.5f))).ToList());
            byte[] bytes = File.ReadAllBytes(good);

            // Three corrupt copies of a good two-row file: one short by 4 bytes, one whose header
            // count says 9, and one with its two rows swapped.
            string truncated = Path.Combine(folder, "truncated.MWD");
            File.WriteAllBytes(truncated, bytes.Take(bytes.Length - 4).ToArray());
            string miscounted = Path.Combine(folder, "miscounted.MWD");
            bytes[2] = 9;
            File.WriteAllBytes(miscounted, bytes);
            string unordered = Path.Combine(folder, "unordered.MWD");
            bytes = File.ReadAllBytes(good);
            File.WriteAllBytes(unordered, bytes.Take(28).Concat(bytes.Skip(56)).Concat(bytes.Skip(28).Take(28)).ToArray());

            // Each bad snapshot must throw before anything is written, so the live file keeps its
            // earlier bytes.
            foreach (string snapshot in new[] { truncated, miscounted, unordered })
            {
                Assert.Throws<InvalidDataException>(() => PriceHistory.Restore(snapshot, live, 7, false));
                Assert.Equal(before, File.ReadAllBytes(live));
            }
            Assert.Equal(20240318, PriceHistory.Restore(good, live, 7, false).LastDate);
            Assert.Equal(File.ReadAllBytes(good), File.ReadAllBytes(live));
        }

        [Fact]
        public void MasterAndXMasterTakeTheFileDatesOrTodayWhenItHasNoRows()
        {
            // ACB and HNX entries are written first so that MASTER and XMASTER have records to
            // update.
            List<Company> companies = new List<Company> { new Company("3", "ACB", "Ngân hàng Á Châu", "0") { eodfileNumber = 259 }, new Company("2", "HNX", "HNX-Index", "1") { eodfileNumber = 258 } };
            Master.reset(ref companies);
            Master.writeMaster(ref companies, folder);
            XMaster.writeXMaster(ref companies, folder);
            PriceFileResult result = PriceHistory.Upsert(Path.Combine(folder, "F259.MWD"), 7, false,
                PriceHistory.Eod("20240315", Row(24.1f)).Concat(PriceHistory.Eod("20240318", Row(24.5f))).ToList());

            string master = Path.Combine(folder, "intraday", "a", "MASTER");
            PriceHistory.Master(master, "ACB", result, 4);
            byte[] m = File.ReadAllBytes(master);
            // MASTER records are 53 bytes after a 53-byte header, and dates are stored as date
            // minus 19000000, so 20240315 becomes 1240315.
            Assert.Equal(1240315f, CommonFunction.ConvertMbf4ToFloat(m.Skip(53 + 25).Take(4).ToArray(), 11));
            Assert.Equal(1240318f, CommonFunction.ConvertMbf4ToFloat(m.Skip(53 + 29).Take(4).ToArray(), 11));

            string xmaster = Path.Combine(folder, "XMASTER");
            PriceHistory.XMaster(xmaster, "ACB", result);
            // HNX gets an empty result with no rows, so both of its dates fall back to today's
            // market day.
            PriceHistory.XMaster(xmaster, "HNX", new PriceFileResult());
            byte[] x = File.ReadAllBytes(xmaster);
            int today = int.Parse(PriceHistory.MarketDay().ToString("yyyyMMdd"));
            // XMASTER records are 150 bytes; ACB is the first record after the header and HNX the
            // second.
            Assert.Equal(new[] { 20240315, 20240318 }, new[] { BitConverter.ToInt32(x, 150 + 80), BitConverter.ToInt32(x, 150 + 108) });
            Assert.Equal(new[] { today, today }, new[] { BitConverter.ToInt32(x, 300 + 80), BitConverter.ToInt32(x, 300 + 116) });

            // A MetaStock MASTER names the HNX index HNXINDEX.
            byte[] metastock = new byte[106];
            // The hand-built file holds a header and one record, named HNXINDEX and padded with
            // spaces to 14 bytes.
            metastock[53] = 1;
            Array.Copy(CommonFunction.FillString("HNXINDEX", 14, 32), 0, metastock, 53 + 36, 14);
            string metastockMaster = Path.Combine(folder, "MetaStock", "MASTER");
            Directory.CreateDirectory(Path.GetDirectoryName(metastockMaster));
            File.WriteAllBytes(metastockMaster, metastock);
            PriceHistory.Master(metastockMaster, "HNX", result, 7);
            // The HNX lookup matches the HNXINDEX record and writes the field width 7 into it; FPT
            // has no record, so it throws.
            Assert.Equal(7, File.ReadAllBytes(metastockMaster)[53 + 4]);
            Assert.Throws<InvalidDataException>(() => PriceHistory.Master(metastockMaster, "FPT", result, 7));
        }

        [Fact]
        public void OverlapCursorIsTheLatestCandleTimeAndMalformedCandlesThrow()
        {
            // The cursor is the latest time whatever the order; true selects the six-field M1
            // format.
            Assert.Equal("100500", PriceHistory.OverlapCursor(new[] { "093000|24.5|100", "100500|24.6|50", "094500|24.4|10" }, false));
            Assert.Equal("0931", PriceHistory.OverlapCursor(new[] { "0931|1|1|1|1|1", "0915|1|1|1|1|1" }, true));

            Assert.Empty(PriceHistory.Intraday("20240315", null));
            // A four-digit time in the three-field intraday format and a five-field M1 line are
            // both rejected as malformed, while a non-numeric price or a dashed date fails in
            // number parsing.
            Assert.Throws<InvalidDataException>(() => PriceHistory.Intraday("20240315", new[] { "0930|24.5|100" }));
            Assert.Throws<InvalidDataException>(() => PriceHistory.M1("20240315", new[] { "0930|24.5|24.6|24.4|100" }));
            Assert.Throws<FormatException>(() => PriceHistory.Intraday("20240315", new[] { "093000|abc|100" }));
            Assert.Throws<FormatException>(() => PriceHistory.Eod("2024-03-15", Row(24.1f)));
        }
    }
}
