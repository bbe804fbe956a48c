/*
 * Extends the company list with symbols that exist only as .DAT history files in the given
 * snapshot directories, keeping the metadata entries first and unchanged. Metadata symbols, and
 * symbols already added from an earlier directory, win over later files; comparison is
 * case-insensitive. Each candidate goes through DataFileIO.HistorySource and a symbol check. An
 * InvalidDataException rejects only that file and logs an error. A summary of the counts is logged
 * at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RenneBex.io
{
    internal sealed class HistoryImportResult
    {
        internal int Imported;
        internal int Missing;
        internal int Failed;
    }

    internal static class HistoryCatalog
    {
        internal static List<objects.Company> Merge(List<objects.Company> metadata, string[] snapshotDirectories)
        {
            List<objects.Company> merged = new List<objects.Company>(metadata);
            HashSet<string> known = new HashSet<string>(metadata.Select(c => c.symbol),
                StringComparer.OrdinalIgnoreCase);
            int added = 0;
            foreach (string directory in snapshotDirectories)
            {
                if (!Directory.Exists(directory))
                {
                    continue;
                }
                // Sorted so that added entries come out in a stable order, whatever order the file
                // system enumerates them in.
                foreach (string file in Directory.EnumerateFiles(directory, "*.DAT").OrderBy(p => p, StringComparer.OrdinalIgnoreCase))
                {
                    string symbol = Path.GetFileNameWithoutExtension(file).ToUpperInvariant();
                    if (known.Contains(symbol))
                    {
                        continue;
                    }
                    try
                    {
                        DataFileIO.HistorySource(directory, symbol, ".DAT");
                        if (symbol.Length > 14 || symbol.Any(c => c > 127))
                        {
                            throw new InvalidDataException("Unsupported history symbol.");
                        }
                        // Classifies the symbol by its shape. An option is C, three letters and
                        // four digits, as in CXYZ1234. VN30F or VN100F prefixes set vn30, and a
                        // leading ^ sets indices.
                        bool option = System.Text.RegularExpressions.Regex.IsMatch(symbol, @"^C[A-Z]{3}\d{4}$");
                        bool vn30 = symbol.StartsWith("VN30F", StringComparison.Ordinal)
                            || symbol.StartsWith("VN100F", StringComparison.Ordinal);
                        bool indices = symbol.StartsWith("^", StringComparison.Ordinal);
                        objects.Company item = new objects.Company("history", symbol, symbol, "8",
                            indices, option, vn30);
                        // If the constructor did not produce a single lowercase letter, none of
                        // the three flags is set, and the path is not "index", the intraday path
                        // falls back to "archive".
                        if (item.intradayPath.Length != 1 || item.intradayPath[0] < 'a' || item.intradayPath[0] > 'z')
                        {
                            if (!option && !vn30 && !indices && item.intradayPath != "index")
                            {
                                item.intradayPath = "archive";
                            }
                        }
                        merged.Add(item);
                        known.Add(symbol);
                        added++;
                    }
                    catch (InvalidDataException ex)
                    {
                        FeedLog.Error("history.catalog.rejected", ex, "file=" + file);
                    }
                }
            }
            FeedLog.Info("history.catalog", "metadata=" + metadata.Count + " archiveOnly=" + added
                + " total=" + merged.Count);
            return merged;
        }
    }
}
