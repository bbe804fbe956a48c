/*
 * Writes one-line, pipe-separated log entries to a size-rotated file, redacting URLs, email
 * addresses, bearer tokens and secret-looking fields before anything reaches disk. Info, Warn,
 * Error and Sampled all funnel into WriteAt. WriteAt stamps each entry with the time, level, run
 * id, process and thread, passes name and detail through Safe, and appends under the shared Sync
 * lock. Configure replaces the default destination. A failed write is tried once more against
 * FallbackPath, with a note naming the sink that failed. Sampled keeps a timestamp per name and
 * key so a repeated event is written at most once per window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;

namespace RenneBex.io
{
    internal static class FeedLog
    {
        /// <summary>
        /// Guards path, Samples and the whole format-and-append step in WriteAt, so entries from
        /// different threads of this process never interleave inside the file.
        /// </summary>
        private static readonly object Sync = new object();
        /// <summary>
        /// Maps "name/key" to the UTC time of the last sampled entry that was actually written.
        /// </summary>
        private static readonly Dictionary<string, DateTime> Samples = new Dictionary<string, DateTime>();
        /// <summary>
        /// Twelve hex characters of a fresh GUID, fixed for the life of the process so all entries
        /// of one run can be grouped together.
        /// </summary>
        private static readonly string RunId = Guid.NewGuid().ToString("N").Substring(0, 12);
        private static readonly int ProcessId = Process.GetCurrentProcess().Id;
        /// <summary>
        /// Used when Configure was never called, and as the second-chance target when writing to
        /// the configured path throws.
        /// </summary>
        internal static readonly string FallbackPath = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "RenneBex", "logs", "log.data");
        private static string path = FallbackPath;

        /// <summary>
        /// Only the assignment is locked. The announcement after it goes through WriteAt, which
        /// already reads the new path. The limits it reports match the constants used in Append.
        /// </summary>
        internal static void Configure(string destination)
        {
            lock (Sync)
            {
                path = destination;
            }
            Info("log.destination", "file=" + destination + " maxBytes=5242880 backups=3");
        }

        /// <summary>
        /// Order matters here. URLs are collapsed to their host first, so any address or credential
        /// inside a URL is gone before the email and key patterns run. The quoted JSON form keeps
        /// its quotes, while the bare key=value form replaces everything up to a line break or
        /// pipe. Escaping CR, LF and tab keeps each entry on one line. A 5000-character input comes
        /// back as its first 4096 characters plus " [truncated]".
        /// </summary>
        internal static string Safe(string value)
        {
            string text = value ?? "";
            text = Regex.Replace(text, "https?://[^\\s<>\"']+", delegate (Match m)
            {
                Uri uri;
                return Uri.TryCreate(m.Value, UriKind.Absolute, out uri)
                    ? "[host=" + uri.Host + "]" : "[url-redacted]";
            }, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"[A-Z0-9._%+\-]+@[A-Z0-9.\-]+\.[A-Z]{2,}",
                "[email-redacted]", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\bBearer\s+[^\s|;]+", "Bearer [redacted]", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"""(password|passwd|token|access_token|refresh_token|checksum|cookie|authorization|email)""\s*:\s*""[^""]*""",
                "\"$1\":\"[redacted]\"", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\b(password|passwd|token|access_token|refresh_token|checksum|cookie|authorization|email)\s*[:=]\s*[^\r\n|]+",
                "$1=[redacted]", RegexOptions.IgnoreCase);
            text = text.Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
            // Any control character left over, other than the tab, LF and CR already escaped
            // above, becomes '?'.
            text = Regex.Replace(text, @"[\x00-\x08\x0B\x0C\x0E-\x1F]", "?");
            return text.Length > 4096 ? text.Substring(0, 4096) + " [truncated]" : text;
        }

        internal static void Info(string name, string detail)
        {
            WriteAt(null, "INFO", name, detail);
        }

        internal static void Warn(string name, string detail)
        {
            WriteAt(null, "WARN", name, detail);
        }

        /// <summary>
        /// The timestamp is refreshed only when an entry is written. With seconds=60, events at 0
        /// s, 30 s and 61 s produce entries at 0 s and 61 s. The check and the update share the
        /// lock, but the write itself happens after the lock is released.
        /// </summary>
        internal static void Sampled(string name, string key, string detail, int seconds = 60, string level = "INFO")
        {
            lock (Sync)
            {
                DateTime previous;
                DateTime now = DateTime.UtcNow;
                if (Samples.TryGetValue(name + "/" + key, out previous) && (now - previous).TotalSeconds < seconds)
                {
                    return;
                }
                Samples[name + "/" + key] = now;
            }
            WriteAt(null, level, name, detail);
        }

        /// <summary>
        /// JSON exceptions are reduced to a line and position or a fixed phrase instead of their
        /// message, and an inner JSON exception is treated the same way, so response content stays
        /// out of the log. Other messages and the stack trace still pass through Safe.
        /// </summary>
        internal static string Describe(Exception error)
        {
            JsonReaderException reader = error as JsonReaderException;
            string reason = reader != null
                ? "Invalid JSON at line=" + reader.LineNumber + " position=" + reader.LinePosition
                : error is JsonException ? "JSON parsing or serialization failed" : error.Message;
            string value = "exception=" + error.GetType().Name + " hresult=0x" + error.HResult.ToString("X8")
                + " reason=" + Safe(reason);
            if (error.InnerException != null)
            {
                value += " inner=" + error.InnerException.GetType().Name + ":" + (error.InnerException is JsonException ? "JSON error (response content omitted)" : Safe(error.InnerException.Message));
            }
            if (!string.IsNullOrEmpty(error.StackTrace))
            {
                value += " stack=" + Safe(error.StackTrace);
            }
            return value;
        }

        internal static void Error(string name, Exception error, string detail = "")
        {
            WriteAt(null, "ERROR", name, detail + " " + Describe(error));
        }

        /// <summary>
        /// A null destination means the configured path. If appending fails, the same line plus the
        /// failed target and the exception type goes to FallbackPath. A failure there is swallowed,
        /// so a broken sink does not surface from this method.
        /// </summary>
        internal static void WriteAt(string destination, string level, string name, string detail)
        {
            lock (Sync)
            {
                string line = DateTimeOffset.Now.ToString("o", CultureInfo.InvariantCulture)
                    + " | " + level + " | run=" + RunId + " pid=" + ProcessId
                    + " tid=" + Thread.CurrentThread.ManagedThreadId
                    + " | " + Safe(name) + " | " + Safe(detail) + Environment.NewLine;
                string target = destination ?? path;
                try
                {
                    Append(target, line);
                }
                catch (Exception ex)
                {
                    try
                    {
                        Append(FallbackPath, line + "Log sink failed: " + Safe(target) + " " + ex.GetType().Name + Environment.NewLine);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Rotates before writing whenever the new line would push the file past 5 MiB. The .3 file
        /// is dropped, .2 becomes .3, .1 becomes .2 and the live file becomes .1, so at most three
        /// backups exist. For example, a 5,242,800-byte file plus a 100-byte line gives 5,242,900
        /// &gt; 5,242,880, which triggers rotation. Text is written as UTF-8 without a byte order
        /// mark.
        /// </summary>
        private static void Append(string destination, string line)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destination)));
            if (File.Exists(destination) && new FileInfo(destination).Length + Encoding.UTF8.GetByteCount(line) > 5242880)
            {
                if (File.Exists(destination + ".3"))
                {
                    File.Delete(destination + ".3");
                }
                for (int index = 2; index >= 1; index--)
                {
                    if (File.Exists(destination + "." + index))
                    {
                        File.Move(destination + "." + index, destination + "." + (index + 1));
                    }
                }
                File.Move(destination, destination + ".1");
            }
            File.AppendAllText(destination, line, new UTF8Encoding(false));
        }
    }
}
