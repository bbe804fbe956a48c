/*
 * Turns portal candles and EOD items into fixed-size MBF records with Intraday, M1 and Eod. Upsert
 * merges these records into a price file, after Read has checked the file's header count, dates,
 * times and ascending order. Key gives each record a yyyyMMddHHmmss number, which serves both for
 * the ordering check and as the merge identity. Summary condenses the records into a
 * PriceFileResult, and Master and XMaster copy that result's first and last dates into the
 * symbol's index record. PrepareMetaStock and Restore use the same Read checks to reject malformed
 * files before anything is accepted.
 */
using RenneBex.encrypt;
using RenneBex.objects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace RenneBex.io
{
    /// <summary>
    /// Builds, merges, checks and indexes MetaStock price files: one header record of fields * 4
    /// bytes (bytes 2-3 hold the record count + 1), then one record per date, or per date and time
    /// when intraday, each field a 4-byte MBF float.
    /// </summary>
    internal static class PriceHistory
    {
        /// <summary>
        /// Used as the first and last date that Master and XMaster write when a file has no
        /// records.
        /// </summary>
        internal static DateTime MarketDay()
        {
            // Vietnam's market runs on UTC+7 all year.
            return DateTime.UtcNow.AddHours(7).Date;
        }

        /// <summary>"HHMMSS|price|volume" candles as 16-byte records of date, time, price, volume.</summary>
        internal static List<byte[]> Intraday(string date, string[] candles)
        {
            List<byte[]> records = new List<byte[]>();
            // A null candle array gives an empty list, which makes Upsert only inspect the file.
            foreach (string candle in candles ?? new string[0])
            {
                string[] p = Candle(candle, 3, 6);
                records.Add(new PriceIntraday(date, p[0], p[1], p[2]).getBytes());
            }
            return records;
        }

        /// <summary>"HHMM|open|high|low|close|volume" candles as 28-byte records, the time as HHMM00.</summary>
        internal static List<byte[]> M1(string date, string[] candles)
        {
            List<byte[]> records = new List<byte[]>();
            foreach (string candle in candles ?? new string[0])
            {
                // For example "0931|10|11|9|10.5|500" gives the time "093100". With the date and
                // five values, that makes seven fields, or 28 bytes.
                string[] p = Candle(candle, 6, 4);
                // Values are parsed with the invariant culture, so "10.5" reads the same on any
                // locale; a non-number throws FormatException.
                records.Add(Record(date, p[0] + "00", p.Skip(1).Select(v => float.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture))));
            }
            return records;
        }

        /// <summary>One 28-byte EOD record: date, open, high, low, close, volume, open interest 0.</summary>
        internal static List<byte[]> Eod(string date, EODItem item)
        {
            // Seven fields: the date followed by six values, so EOD files use 28-byte records like
            // M1.
            return new List<byte[]> { Record(date, null, new float[] { item.open, item.high, item.low, item.close, item.volume, 0 }) };
        }

        private static string[] Candle(string candle, int parts, int timeDigits)
        {
            string[] p = (candle ?? "").Split('|');
            // The time must be exactly timeDigits digits, so "931" is rejected for M1 and "9301"
            // for tick candles.
            if (p.Length != parts || !Regex.IsMatch(p[0], "^[0-9]{" + timeDigits + "}$"))
            {
                throw new InvalidDataException("Malformed candle.");
            }
            return p;
        }

        private static byte[] Record(string date, string time, IEnumerable<float> values)
        {
            // The date must be exactly yyyyMMdd, or ParseExact throws FormatException.
            DateTime day = DateTime.ParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture);
            // The date field comes first. For example 2024-03-15 becomes 1240315 and is stored as
            // MBF.
            List<byte> record = new List<byte>(CommonFunction.ConvertFloatToMbf4(CommonFunction.DateToSingle(day)));
            if (time != null)
            {
                // The time string is parsed as an integer, so "093100" is stored as 93100.
                record.AddRange(CommonFunction.timeToMBFByte(time));
            }
            foreach (float value in values)
            {
                record.AddRange(CommonFunction.ConvertFloatToMbf4(value));
            }
            return record.ToArray();
        }

        /// <summary>The latest candle time, so the next request overlaps the last candle.</summary>
        internal static string OverlapCursor(string[] candles, bool minute)
        {
            // The maximum is taken over integers, so leading zeros don't affect it. An empty array
            // throws InvalidOperationException, and a malformed candle throws
            // InvalidDataException.
            int latest = candles.Max(c => int.Parse(Candle(c, minute ? 6 : 3, minute ? 4 : 6)[0], CultureInfo.InvariantCulture));
            // The zero padding is restored: 931 becomes "0931", and 93015 becomes "093015".
            return latest.ToString(minute ? "D4" : "D6", CultureInfo.InvariantCulture);
        }

        private static int Field(byte[] record, int index)
        {
            // The float is truncated to int, and the field index also serves as the place named in
            // any MBF error.
            return (int)CommonFunction.ConvertMbf4ToFloat(record.Skip(index * 4).Take(4).ToArray(), index);
        }

        private static long Key(byte[] record, bool intraday)
        {
            // Example: date 1240315 becomes 20240315 and then 20240315000000, and time 93100 gives
            // 20240315093100. Daily files always get time 0, so their key is only the date.
            return (Field(record, 0) + 19000000L) * 1000000 + (intraday ? Field(record, 1) : 0);
        }

        /// <summary>
        /// Reads a whole price file and throws InvalidDataException unless its length, header
        /// count, dates, times and ascending order fit the layout.
        /// </summary>
        private static List<byte[]> Read(string path, int fields, bool intraday, out byte[] header)
        {
            byte[] data = ReadAll(path);
            int size = fields * 4;
            int count = data.Length / size - 1;
            // Header bytes 2-3 hold a little-endian count that must equal the record count plus
            // one, capped at 65535. For example, a 28-byte-field file of 11 * 28 bytes needs 11.
            // The length checks run first, so short data never reaches data[2].
            if (data.Length < size || data.Length % size != 0 || (data[2] | data[3] << 8) != Math.Min(count + 1, 65535))
            {
                throw new InvalidDataException("Not a " + fields + "-field price file: " + Path.GetFileName(path));
            }
            header = new byte[size];
            Array.Copy(data, header, size);
            List<byte[]> records = new List<byte[]>();
            // Because previous starts at 0 and the test is key <= previous, both duplicate keys
            // and descending keys are rejected.
            long previous = 0;
            DateTime day;
            for (int offset = size; offset < data.Length; offset += size)
            {
                byte[] record = new byte[size];
                Array.Copy(data, offset, record, 0, size);
                long key = Key(record, intraday);
                int time = (int)(key % 1000000);
                // The time is split into HH, MM and SS, and the date must be a real calendar date,
                // so 20240230 fails.
                if (key <= previous || time / 10000 > 23 || time / 100 % 100 > 59 || time % 100 > 59
                    || !DateTime.TryParseExact((key / 1000000).ToString(CultureInfo.InvariantCulture), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day))
                {
                    throw new InvalidDataException("Bad or unordered record in " + Path.GetFileName(path));
                }
                previous = key;
                records.Add(record);
            }
            return records;
        }

        private static byte[] ReadAll(string path)
        {
            using (FileStream stream = DataFileIO.OpenRead(path))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // The whole file is read in one call, with its length cast to int.
                return reader.ReadBytes((int)stream.Length);
            }
        }

        private static PriceFileResult Summary(List<byte[]> records, int fields, bool intraday)
        {
            PriceFileResult result = new PriceFileResult { Count = records.Count };
            if (records.Count > 0)
            {
                // Key with intraday set to false is date * 1000000, so dividing gives back
                // yyyyMMdd.
                result.FirstDate = (int)(Key(records[0], false) / 1000000);
                result.LastDate = (int)(Key(records[records.Count - 1], false) / 1000000);
                result.LastTime = intraday ? Field(records[records.Count - 1], 1) : 0;
                // Length matches the size Upsert writes, (records + 1) * fields * 4. An empty list
                // leaves FirstDate, LastDate, LastTime and Length at their defaults.
                result.Length = (records.Count + 1) * fields * 4L;
            }
            return result;
        }

        internal static PriceFileResult Inspect(string path, int fields, bool intraday)
        {
            byte[] header;
            return Summary(Read(path, fields, intraday, out header), fields, intraday);
        }

        internal static void ValidateSnapshot(string path, int fields, bool intraday)
        {
            // The summary is discarded; only the exceptions Read throws matter here.
            Inspect(path, fields, intraday);
        }

        /// <summary>
        /// Merges records into the file (a record of the same date, or date and time when intraday,
        /// is replaced), keeps it sorted and rewrites it whole; an empty list only inspects.
        /// </summary>
        internal static PriceFileResult Upsert(string path, int fields, bool intraday, List<byte[]> records)
        {
            bool exists = File.Exists(path);
            if (records.Count == 0)
            {
                // With no new records, an existing file is validated and summarized, and a missing
                // file gives an empty result without being created.
                return exists ? Inspect(path, fields, intraday) : new PriceFileResult();
            }
            // A new file gets an all-zero header apart from the count written below; an existing
            // file keeps its own header from Read.
            byte[] header = new byte[fields * 4];
            SortedDictionary<long, byte[]> merged = new SortedDictionary<long, byte[]>();
            if (exists)
            {
                foreach (byte[] record in Read(path, fields, intraday, out header))
                {
                    merged[Key(record, intraday)] = record;
                }
            }
            foreach (byte[] record in records)
            {
                if (record.Length != fields * 4)
                {
                    throw new ArgumentException("Record does not fit a " + fields + "-field file.");
                }
                // A new record replaces an existing record with the same key, and a later record
                // in the list replaces an earlier one.
                merged[Key(record, intraday)] = record;
            }
            // The same 65535 cap that Read checks. For example, three merged records give 4,
            // written as bytes 04 00.
            int last = Math.Min(merged.Count + 1, 65535);
            header[2] = (byte)last;
            header[3] = (byte)(last >> 8);
            // The SortedDictionary yields records in ascending key order, so the rewritten file
            // passes Read's order check.
            DataFileIO.ReplaceContents(path, header.Concat(merged.Values.SelectMany(r => r)).ToArray());
            return Summary(merged.Values.ToList(), fields, intraday);
        }

        /// <summary>Checks the snapshot, then copies it over the live file.</summary>
        internal static PriceFileResult Restore(string source, string destination, int fields, bool intraday)
        {
            // Inspect throws before any copy, so a malformed snapshot leaves the destination
            // untouched.
            PriceFileResult result = Inspect(source, fields, intraday);
            DataFileIO.CopyHistory(source, destination);
            return result;
        }

        private static bool Listed(string stored, string symbol)
        {
            // Padding spaces and NULs are stripped, and slashes in the stored name are ignored.
            // HNX and UPCOM also match the stored names HNXINDEX and UPINDEX.
            string name = stored.Trim().Replace("\0", string.Empty);
            return symbol == name.Replace("/", "") || (symbol == "HNX" && name == "HNXINDEX") || (symbol == "UPCOM" && name == "UPINDEX");
        }

        /// <summary>
        /// Sets the symbol's record in a MASTER to the file's layout and its first and last dates
        /// (today's market day for a file with no rows).
        /// </summary>
        internal static void Master(string masterPath, string symbol, PriceFileResult result, int fields)
        {
            int today = int.Parse(MarketDay().ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            // MASTER keeps dates as yyyyMMdd minus 19000000 in MBF, for example 20240315 becomes
            // 1240315.
            byte[] first = CommonFunction.ConvertFloatToMbf4((result.Count > 0 ? result.FirstDate : today) - 19000000);
            byte[] last = CommonFunction.ConvertFloatToMbf4((result.Count > 0 ? result.LastDate : today) - 19000000);
            DataFileIO.Transform(masterPath, delegate (byte[] master)
            {
                // MASTER records are 53 bytes, with a 14-byte name at offset 36.
                int record = Find(master, 53, 36, 14, symbol);
                // Byte 3 takes the record length and byte 4 the field count, so seven fields give
                // 28 and 7. The first and last dates go at offsets 25 and 29.
                master[record + 3] = (byte)(fields * 4);
                master[record + 4] = (byte)fields;
                CommonFunction.replaceByte(ref master, first, record + 25);
                CommonFunction.replaceByte(ref master, last, record + 29);
                return master;
            });
        }

        /// <summary>Sets the symbol's first and last dates in XMASTER, at the offsets writeXMaster uses.</summary>
        internal static void XMaster(string xmasterPath, string symbol, PriceFileResult result)
        {
            int today = int.Parse(MarketDay().ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            // XMASTER keeps the full yyyyMMdd as a 4-byte little-endian integer.
            byte[] first = CommonFunction.IntDateToByte(result.Count > 0 ? result.FirstDate : today);
            byte[] last = CommonFunction.IntDateToByte(result.Count > 0 ? result.LastDate : today);
            DataFileIO.Transform(xmasterPath, delegate (byte[] xmaster)
            {
                // XMASTER records are 150 bytes, with a 15-byte name at offset 1.
                int record = Find(xmaster, 150, 1, 15, symbol);
                foreach (int field in new[] { 80, 104, 112 })
                    CommonFunction.replaceByte(ref xmaster, first, record + field);
                // Only the three low bytes of the first date are written at offset 84.
                Array.Copy(first, 0, xmaster, record + 84, 3);
                foreach (int field in new[] { 108, 116 })
                    CommonFunction.replaceByte(ref xmaster, last, record + field);
                return xmaster;
            });
        }

        private static int Find(byte[] index, int size, int nameOffset, int nameLength, string symbol)
        {
            // The index must consist of whole records. The loop starts at size, so the first
            // record, the header, is never matched.
            if (index.Length < size || index.Length % size != 0)
            {
                throw new InvalidDataException("Invalid index length.");
            }
            for (int record = size; record < index.Length; record += size)
            {
                if (Listed(Encoding.ASCII.GetString(index, record + nameOffset, nameLength), symbol))
                {
                    return record;
                }
            }
            // A symbol with no matching record throws instead of adding a record.
            throw new InvalidDataException("Symbol not listed in index: " + symbol);
        }

        /// <summary>
        /// The prepare step of the MetaStock archive: every MASTER of the unpacked tree and every
        /// price file it lists must be well formed, or the archive is rejected.
        /// </summary>
        internal static void PrepareMetaStock(string destination, string source)
        {
            // MASTER files are searched in every subfolder of the unpacked tree.
            foreach (string masterPath in Directory.EnumerateFiles(source, "MASTER", SearchOption.AllDirectories))
            {
                byte[] master = ReadAll(masterPath);
                // Each MASTER must be whole 53-byte records, and its first record is skipped as
                // the header.
                if (master.Length < 53 || master.Length % 53 != 0)
                {
                    throw new InvalidDataException("Invalid MetaStock MASTER length.");
                }
                for (int record = 53; record < master.Length; record += 53)
                {
                    /// <summary>
                    /// Byte 4 is the field count and byte 0 the file number, so file number 12
                    /// names F12.DAT in the MASTER's folder.
                    /// </summary>
                    int fields = master[record + 4];
                    if (fields < 4)
                    {
                        throw new InvalidDataException("Invalid MetaStock MASTER record.");
                    }
                    // Time frame 'I' marks intraday files, whose records also carry a time.
                    ValidateSnapshot(Path.Combine(Path.GetDirectoryName(masterPath), "F" + master[record] + ".DAT"), fields, master[record + 33] == 'I');
                }
            }
        }
    }
}
