/*
 * Rewrites the XMASTER index in a folder as a 150-byte header plus one 150-byte record per
 * company, in list order, and stores each final file number back into eodfileNumber. A number
 * already recorded for a symbol in the old XMASTER is kept. A new symbol keeps its own number when
 * that is free; otherwise it takes the lowest free number from 256 up, where numbers in old
 * records and F<n>.MWD files count as taken. Old records for symbols not in the list are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using RenneBex.objects;
using RenneBex.encrypt;

namespace RenneBex.io
{
    class XMaster
    {
        public static void writeXMaster(ref List<Company> companies, string folder)
        {
            // The header stores the count in two bytes, so more than 65535 entries cannot be
            // represented.
            if (companies.Count > 65535) throw new InvalidDataException("Too many XMASTER entries.");
            // Each requested number must fit the 16-bit field at offset 65. Symbols must be
            // unique, non-blank, ASCII and at most 15 characters to fit the 15-byte field at
            // offset 1.
            if (companies.Any(c => c.eodfileNumber < 1 || c.eodfileNumber > 65535)
                || companies.Select(c => c.symbol).Distinct(StringComparer.Ordinal).Count() != companies.Count
                || companies.Any(c => string.IsNullOrWhiteSpace(c.symbol) || c.symbol.Length > 15 || c.symbol.Any(ch => ch > 127)))
                throw new InvalidDataException("Invalid or duplicate XMASTER file mapping.");
            Directory.CreateDirectory(folder);
            Dictionary<string, int> existing = new Dictionary<string, int>(StringComparer.Ordinal);
            HashSet<int> used = new HashSet<int>();
            string path = Path.Combine(folder, "XMASTER");
            if (File.Exists(path)) using (FileStream file = DataFileIO.OpenRead(path))
                using (BinaryReader br = new BinaryReader(file))
                {
                    if (file.Length < 150 || file.Length % 150 != 0) throw new InvalidDataException("Invalid existing XMASTER length.");
                    for (long p = 150; p < file.Length; p += 150)
                    {
                        // Each old record gives its symbol from bytes 1 to 15 and a little-endian
                        // 16-bit number at offset 65. An empty symbol, a zero number, or a
                        // repeated symbol or number throws before anything is written.
                        file.Position = p + 1; string symbol = Encoding.ASCII.GetString(br.ReadBytes(15)).TrimEnd(' ', '\0');
                        file.Position = p + 65; int number = br.ReadUInt16();
                        if (symbol.Length == 0 || number == 0 || existing.ContainsKey(symbol) || !used.Add(number))
                            throw new InvalidDataException("Conflicting XMASTER mapping; existing price files retained.");
                        existing.Add(symbol, number);
                    }
                }
            // Files F1.MWD to F65535.MWD reserve their numbers too, so a price file without a
            // record is not handed to another symbol.
            foreach (string d in Directory.EnumerateFiles(folder, "F*.MWD"))
                if (int.TryParse(Path.GetFileNameWithoutExtension(d).Substring(1), out int n) && n > 0 && n <= 65535) used.Add(n);
            foreach (Company company in companies)
            {
                int number;
                if (!existing.TryGetValue(company.symbol, out number))
                {
                    number = company.eodfileNumber;
                    // A taken number is replaced by the lowest free one from 256 to 65535; e.g. a
                    // new symbol asking for 5 while F5.MWD exists gets 256 if that is free.
                    // FirstOrDefault yields 0 when every number is taken, and that is reported as
                    // exhausted.
                    if (used.Contains(number)) number = Enumerable.Range(256, 256 * 255).FirstOrDefault(n => !used.Contains(n));
                    if (number == 0) throw new InvalidDataException("XMASTER file-number capacity exhausted.");
                    used.Add(number); existing.Add(company.symbol, number);
                }
                company.eodfileNumber = number;
            }

            byte[] buffer = new byte[(companies.Count + 1) * 150];
            // Header bytes 10 and 11 carry the record count, low byte first.
            buffer[10] = (byte)(companies.Count); buffer[11] = (byte)(companies.Count >> 8);
            int pointer;
            for (int i = 0; i < companies.Count; i++)
            {
                Company item = companies[i];
                pointer = (i + 1) * 150;
                // Record layout: marker 1 at byte 0, symbol at 1, company name padded to 46 bytes
                // at 16, 68 at 62, file number little-endian at 65, 127 at 70, then the date
                // fields.
                buffer[pointer] = 1;
                Array.Copy(CommonFunction.FillString(item.symbol, 15, 32), 0, buffer, pointer + 1, 15);
                Array.Copy(CommonFunction.FillString(item.company, 46, 32), 0, buffer, pointer + 16, 46);
                buffer[pointer + 62] = 68;
                buffer[pointer + 65] = (byte)(item.eodfileNumber);
                buffer[pointer + 66] = (byte)(item.eodfileNumber >> 8);
                buffer[pointer + 70] = 127;
                // Dates default to today's market day as a yyyyMMdd integer. They are replaced by
                // the first and last dates of the F<n>.MWD file when PriceHistory.Inspect reports
                // at least one record.
                int Datestart = int.Parse(PriceHistory.MarketDay().ToString("yyyyMMdd"));
                int Datelast = Datestart; string dataFile = System.IO.Path.Combine(folder, "F" + item.eodfileNumber + ".MWD");
                if (System.IO.File.Exists(dataFile))
                {
                    PriceFileResult inspected = PriceHistory.Inspect(dataFile, 7, false);
                    if (inspected.Count > 0) { Datestart = inspected.FirstDate; Datelast = inspected.LastDate; }
                }
                byte[] bytesDstart = CommonFunction.IntDateToByte(Datestart);
                byte[] bytesDlast = CommonFunction.IntDateToByte(Datelast);
                // The start date goes to offsets 80, 104 and 112, plus its first 3 bytes at 84;
                // the last date goes to 108 and 116.
                foreach (int field in new[] { 80, 104, 112 })
                    Array.Copy(bytesDstart, 0, buffer, pointer + field, 4);
                Array.Copy(bytesDstart, 0, buffer, pointer + 84, 3);
                foreach (int field in new[] { 108, 116 })
                    Array.Copy(bytesDlast, 0, buffer, pointer + field, 4);
            }//end for
            DataFileIO.ReplaceContents(Path.Combine(folder, "XMASTER"), buffer);
        }//end writeXMaster
    }
}
