/*
 * Maps each company to a MASTER directory and a file number from 1 to 255, grouped by the names in
 * BaseGroups, and rewrites the MASTER index files that list those numbers. reset folds shard names
 * such as "a_002" back to their base group and clears the number to -1. writeMaster reads what the
 * "intraday" and "m1" trees already hold through ReadDirectory and keeps every existing
 * symbol-to-number pair. It gives each new symbol a free slot, opening a numbered shard when every
 * directory is full, and writes each MASTER through WriteMasterBlock. readOldMasterMetaStock works
 * the other way, turning a MASTER into F<n>.DAT paths on matching companies.
 */
using RenneBex.encrypt;
using RenneBex.objects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace RenneBex.io
{
    internal class Master
    {
        /// <summary>
        /// writeMaster processes the groups in this order, and every company's intradayPath must
        /// resolve to one of them through BaseGroup.
        /// </summary>
        private static readonly string[] BaseGroups =
        {
            "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p",
            "q", "r", "s", "t", "u", "v", "w", "x", "y", "z", "index", "chungquyen",
            "phaisinh", "forex_commondity", "archive"
        };
        /// <summary>
        /// Returns the canonical lower-case group for a directory name. It accepts the bare group
        /// in any case, or the group plus "_" and a serial of 3 to 5 digits whose value is at least
        /// 2. For example "A_002" gives "a", while "a_1", "a_001" and "a_x12" fall through. Any
        /// other name, including null, throws InvalidDataException, which callers rely on to reject
        /// unknown paths.
        /// </summary>
        private static string BaseGroup(string name)
        {
            foreach (string group in BaseGroups)
            {
                if (string.Equals(name, group, StringComparison.OrdinalIgnoreCase)) return group;
                if (name != null && name.StartsWith(group + "_", StringComparison.OrdinalIgnoreCase))
                {
                    string serial = name.Substring(group.Length + 1);
                    if (serial.Length >= 3 && serial.Length <= 5 && serial.All(c => c >= '0' && c <= '9')
                        && int.TryParse(serial, out int number) && number >= 2)
                        return group;
                }
            }
            throw new InvalidDataException("Unsupported MASTER directory name.");
        }
        /// <summary>
        /// Undoes a previous assignment so writeMaster starts from base groups: each shard path
        /// collapses to its group and the file number becomes -1. An unrecognised path throws
        /// partway, leaving the earlier companies already changed.
        /// </summary>
        public static void reset(ref List<Company> companies)
        {
            foreach (Company company in companies)
            {
                company.intradayPath = BaseGroup(company.intradayPath);
                company.intradayFileNumber = -1;
            }
        }
        /// <summary>
        /// Accumulates one directory's state across both streams. Symbols holds symbol-to-number
        /// pairs read from MASTER records. Used holds every taken number, whether taken by such a
        /// record or by an F&lt;n&gt;.DAT file found on disk, so new assignments avoid both.
        /// </summary>
        private sealed class DirectoryMap
        {
            internal string Name;
            internal Dictionary<string, int> Symbols = new Dictionary<string, int>(StringComparer.Ordinal);
            internal HashSet<int> Used = new HashSet<int>();
        }
        /// <summary>
        /// Builds the map for one directory name by merging the MASTER files under
        /// root/intraday/name and root/m1/name. Either may be absent, in which case only its price
        /// files, if any, add to Used.
        /// </summary>
        private static DirectoryMap ReadDirectory(string root, string name)
        {
            DirectoryMap result = new DirectoryMap { Name = name };
            foreach (string stream in new[] { "intraday", "m1" })
            {
                string folder = Path.Combine(root, stream, name);
                string path = Path.Combine(folder, "MASTER");
                if (File.Exists(path)) using (FileStream file = DataFileIO.OpenRead(path))
                {
                    using (BinaryReader reader = new BinaryReader(file))
                    {
                    // A MASTER is a 53-byte header followed by 53-byte records, at most 255 of
                    // them. A length of 53 * 257 (256 records), or any partial record, is
                    // rejected.
                    if (file.Length < 53 || file.Length % 53 != 0 || file.Length / 53 - 1 > 255)
                        throw new InvalidDataException("Invalid MASTER length in " + stream + "/" + name);
                    HashSet<int> numbers = new HashSet<int>();
                    HashSet<string> symbols = new HashSet<string>();
                    for (long pos = 53; pos < file.Length; pos += 53)
                    {
                        // Each record holds its file number in its first byte and a 14-byte ASCII
                        // symbol at offset 36, matching what WriteMasterBlock writes. Trailing
                        // spaces and nulls are trimmed from the symbol.
                        file.Position = pos; int number = reader.ReadByte();
                        file.Position = pos + 36; string symbol = Encoding.ASCII.GetString(reader.ReadBytes(14)).TrimEnd(' ', '\0');
                        // Rejects a zero number, an empty symbol, and a number or symbol repeated
                        // within one file. It also rejects disagreement with the stream already
                        // merged, e.g. intraday AAA at 3 with m1 AAA at 4, or m1 BBB at 3 when
                        // intraday has AAA at 3. Identical pairs in both streams are accepted.
                        if (number == 0 || symbol.Length == 0 || !numbers.Add(number) || !symbols.Add(symbol)
                            || (result.Symbols.TryGetValue(symbol, out int previous) && previous != number)
                            || result.Symbols.Any(pair => pair.Value == number && pair.Key != symbol))
                            throw new InvalidDataException("Conflicting MASTER mappings in " + stream + "/" + name + "; price files retained.");
                        result.Symbols[symbol] = number; result.Used.Add(number);
                    }
                    }
                }
                // Price files F1.DAT to F255.DAT mark their numbers used even when no MASTER
                // record names them, so an orphaned file is not reassigned to a new symbol. Names
                // whose tail is not a number are ignored.
                if (Directory.Exists(folder))
                    foreach (string path2 in Directory.EnumerateFiles(folder, "F*.DAT"))
                        if (int.TryParse(Path.GetFileNameWithoutExtension(path2).Substring(1), out int n) && n > 0 && n <= 255) result.Used.Add(n);
            }
            return result;
        }
        /// <summary>
        /// Runs in three passes. First it validates every company before anything is read or
        /// written, then it assigns a directory and number per group, then it rewrites the MASTER
        /// of every directory seen, in both streams.
        /// </summary>
        public static void writeMaster(ref List<Company> companies, string root)
        {
            List<Company> activeCompanies = companies;
            foreach (Company company in companies)
            {
                DataFileIO.HistorySource(root, company.symbol, ".DAT");
                // Symbols over 14 characters or with non-ASCII characters are refused because the
                // symbol field at offset 36 holds 14 single bytes. BaseGroup is called only so an
                // unsupported intradayPath throws here, before any file is touched.
                if (company.symbol.Length > 14 || company.symbol.Any(c => c > 127))
                    throw new InvalidDataException("Unsupported MASTER symbol.");
                BaseGroup(company.intradayPath);
            }
            // A duplicate would get two records in the same MASTER, so it is refused before any
            // directory is read.
            if (companies.Select(c => c.symbol).Distinct(StringComparer.Ordinal).Count() != companies.Count)
                throw new InvalidDataException("Duplicate company symbols.");
            Dictionary<string, DirectoryMap> previousDirectories = new Dictionary<string, DirectoryMap>(StringComparer.OrdinalIgnoreCase);
            foreach (string baseName in BaseGroups)
            {
                // The bare group is always included, even when neither stream has such a folder,
                // so it is the first candidate for new symbols.
                HashSet<string> directories = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { baseName };
                foreach (string stream in new[] { "intraday", "m1" })
                {
                    string streamRoot = Path.Combine(root, stream); if (!Directory.Exists(streamRoot)) continue;
                    foreach (string folder in Directory.GetDirectories(streamRoot))
                    {
                        string n = Path.GetFileName(folder).ToLowerInvariant();
                        // Folder names are lower-cased and kept only when BaseGroup maps them back
                        // to this group; names it rejects, such as "a_1", are skipped.
                        if (n == baseName || n.StartsWith(baseName + "_", StringComparison.Ordinal))
                            try { if (BaseGroup(n) == baseName) directories.Add(n); } catch (InvalidDataException) { continue; }
                    }
                }
                // Sorting by length and then ordinally puts the bare group first and the
                // zero-padded shards in numeric order, e.g. a, a_002, a_010, a_999, a_1000, so new
                // symbols fill the earliest shard with room.
                List<DirectoryMap> maps = directories.OrderBy(n => n.Length).ThenBy(n => n, StringComparer.Ordinal).Select(n => ReadDirectory(root, n)).ToList();
                Dictionary<string, DirectoryMap> existing = new Dictionary<string, DirectoryMap>(StringComparer.OrdinalIgnoreCase);
                // A symbol may live in only one directory of the group. This lookup ignores case,
                // so "abc" in a and "ABC" in a_002 also count as a clash.
                foreach (DirectoryMap map in maps) foreach (string symbol in map.Symbols.Keys)
                {
                    if (existing.ContainsKey(symbol)) throw new InvalidDataException("Ticker is mapped in multiple MASTER directories: " + symbol);
                    existing[symbol] = map;
                }
                foreach (Company company in companies.Where(c => BaseGroup(c.intradayPath) == baseName))
                {
                    DirectoryMap map;
                    // Symbols already on disk keep their directory and number; only unseen symbols
                    // get a new slot.
                    if (!existing.TryGetValue(company.symbol, out map))
                    {
                        // A directory takes new symbols while fewer than 255 of its numbers are
                        // used. When none qualifies, the smallest unused serial from 2 upward
                        // names a new shard. For example, with a and a_002 present the new shard
                        // is a_003, and serials past 999 widen to four or five digits.
                        map = maps.FirstOrDefault(m => m.Used.Count < 255);
                        if (map == null)
                        {
                            int serial = 2;
                            while (serial <= 99999 && directories.Contains(baseName + "_" + serial.ToString("D3"))) serial++;
                            if (serial > 99999)
                                throw new InvalidDataException("MASTER shard capacity exhausted.");
                            string name = baseName + "_" + serial.ToString("D3"); directories.Add(name);
                            map = new DirectoryMap { Name = name }; maps.Add(map);
                        }
                        // The new number is the lowest free one from 1 to 255, e.g. with Used =
                        // {1, 2, 4} the symbol gets 3.
                        int id = Enumerable.Range(1, 255).First(n => !map.Used.Contains(n));
                        map.Symbols.Add(company.symbol, id); map.Used.Add(id); existing.Add(company.symbol, map);
                    }
                    company.intradayPath = map.Name; company.intradayFileNumber = map.Symbols[company.symbol];
                }
                // Maps of every group are kept, including those with no active company, so their
                // MASTER files are rewritten too.
                foreach (DirectoryMap map in maps) previousDirectories.Add(map.Name, map);
            }
            foreach (DirectoryMap map in previousDirectories.Values)
            {
                // Records are ordered by file number. A symbol still listed in a MASTER but absent
                // from the companies for this directory is written through a placeholder company
                // that keeps its old number, so existing records and their price files stay
                // indexed.
                List<Company> records = map.Symbols.OrderBy(p => p.Value)
                    .Select(pair => activeCompanies.FirstOrDefault(c => c.symbol == pair.Key && c.intradayPath == map.Name)
                        ?? new Company("retired", pair.Key, pair.Key, "8", false, false, false)
                        {
                            intradayPath = map.Name, intradayFileNumber = pair.Value,
                        }).ToList();
                // Each directory gets two MASTER files: the intraday one with 4 fields per price
                // record and the m1 one with 7.
                foreach (int fields in new[] { 4, 7 })
                {
                    string folder = Path.Combine(root, fields == 4 ? "intraday" : "m1", map.Name);
                    // Header byte 0 holds the record count, and byte 2 holds the highest used
                    // number, which includes numbers held only by orphaned F<n>.DAT files. Both
                    // fit in a byte because a directory's numbers lie in 1 to 255.
                    byte[] buffer = new byte[(records.Count + 1) * 53]; buffer[0] = (byte)records.Count; buffer[2] = map.Used.Count == 0 ? (byte)0 : (byte)map.Used.Max();
                    int pointer = 53;
                    // Each record's dates come from its own F<n>.DAT in that stream's folder. The
                    // fallback is today's market day converted to a 4-byte float.
                    foreach (Company item in records) WriteMasterBlock(ref buffer, ref pointer, item, fields, Path.Combine(folder, "F" + item.intradayFileNumber + ".DAT"), CommonFunction.ConvertFloatToMbf4(CommonFunction.DateToSingle(PriceHistory.MarketDay())));
                    DataFileIO.ReplaceContents(Path.Combine(folder, "MASTER"), buffer);
                }
            }
        }

        /// <summary>
        /// Writes one 53-byte MASTER record at pointer and advances pointer by exactly 53, so
        /// consecutive calls fill consecutive records. The fields are: file number, fixed bytes,
        /// record length (fields * 4, e.g. 16 for intraday), field count, symbol padded to 16
        /// bytes, first and last dates at offsets 25 and 29, and the symbol again as 14 bytes at
        /// offset 36, where the readers look for it.
        /// </summary>
        public static void WriteMasterBlock(ref byte[] buffer, ref int pointer, Company company, int numberOfFields, string filePath, byte[] todayBytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            long len = File.Exists(filePath) ? new FileInfo(filePath).Length : 0;
            buffer[pointer++] = (byte)(company.intradayFileNumber);
            buffer[pointer++] = 101;
            buffer[pointer++] = 0;
            buffer[pointer++] = (byte)(numberOfFields * 4);
            buffer[pointer++] = (byte)(numberOfFields);
            buffer[pointer++] = 0;
            buffer[pointer++] = 0;

            byte[] bytesSymbol = CommonFunction.FillString(company.symbol, 16, 32);
            Array.Copy(bytesSymbol, 0, buffer, pointer, 16);
            pointer += 16;
            buffer[pointer++] = 0;
            buffer[pointer++] = 0;

            // A price file no longer than fields * 4 bytes is treated as holding no data, and both
            // dates become today. Otherwise the 4 bytes read at the start of the second record and
            // of the last record become the first and last dates. For example, with 4 fields and a
            // 48-byte file the reads start at offsets 16 and 32.
            if (len <= numberOfFields * 4)
            {
                Array.Copy(todayBytes, 0, buffer, pointer, 4);
                pointer += 4;
                Array.Copy(todayBytes, 0, buffer, pointer, 4);
                pointer += 4;
            }
            else
            {
                byte[] bytesFirstDate = CommonFunction.readBytesFromFiles(filePath, 4, numberOfFields * 4);
                byte[] bytesLastDate = CommonFunction.readBytesFromFiles(filePath, 4, (int)(len - (numberOfFields * 4)));

                Array.Copy(bytesFirstDate, 0, buffer, pointer, 4);
                pointer += 4;
                Array.Copy(bytesLastDate, 0, buffer, pointer, 4);
                pointer += 4;
            }
            buffer[pointer++] = 73;
            buffer[pointer++] = 0;
            buffer[pointer++] = 0;

            // Only the first 14 symbol bytes fit here; the 14-character limit in writeMaster means
            // nothing is cut.
            Array.Copy(bytesSymbol, 0, buffer, pointer, 16 - 2);
            pointer += 16 - 2;
            buffer[pointer++] = 0;
            buffer[pointer++] = 42;
            buffer[pointer++] = 0;
        }

        /// <summary>
        /// Sets eodMetastockPath or intradayMetastockPath, as EOD selects, to "&lt;MASTER
        /// folder&gt;/F&lt;n&gt;.DAT" for each company named by a record of the given MASTER. A
        /// missing file changes nothing, and a length that is not a whole number of 53-byte records
        /// throws.
        /// </summary>
        public static void readOldMasterMetaStock(ref List<Company> companies, string masterPath, bool EOD = true)
        {
            if (File.Exists(masterPath))
            {
                using (FileStream fs = DataFileIO.OpenRead(masterPath))
                using (BinaryReader br = new BinaryReader(fs))
                {
                    if (fs.Length < 53 || fs.Length % 53 != 0) throw new InvalidDataException("Invalid MetaStock MASTER length.");
                    if (br.BaseStream.Length > 53)
                    {
                        br.BaseStream.Position = 53;
                        for (int record = 53; record < br.BaseStream.Length; record += 53)
                        {
                            br.BaseStream.Position = record;
                            int fromFile = br.ReadByte();
                            br.BaseStream.Position = record + 36;
                            /// <summary>
                            /// The 14 symbol bytes are decoded with the reader's encoding, then
                            /// trimmed of whitespace and stripped of nulls.
                            /// </summary>
                            string sb = new String(br.ReadChars(14));
                            sb = sb.Trim().Replace("\0", string.Empty);
                            foreach (Company company in companies)
                            {
                                // A record matches a company whose symbol equals the record's
                                // symbol with slashes removed; HNX and UPCOM also match HNXINDEX
                                // and UPINDEX. Only the first matching company is updated per
                                // record, and a later record for the same symbol overwrites the
                                // earlier path.
                                if (company.symbol == sb.Replace("/", "") ||
                                    (company.symbol == "HNX" && sb == "HNXINDEX") ||
                                    (company.symbol == "UPCOM" && sb == "UPINDEX"))
                                {
                                    if (EOD == true)
                                    {
                                        company.eodMetastockPath = string.Format("{0}/F{1}.DAT", Path.GetDirectoryName(masterPath), fromFile);
                                        break;
                                    }
                                    else
                                    {
                                        company.intradayMetastockPath = string.Format("{0}/F{1}.DAT", Path.GetDirectoryName(masterPath), fromFile);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }//using
            }
        }
    }
}
