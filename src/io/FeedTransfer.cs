/*
 * Downloads text, JSON feeds, single files and zip archives over HTTP(S) with bounded size, time,
 * redirects and retries. Every public entry point fills a TransferPolicy through Context and hands
 * a per-attempt delegate to Run. Run retries retryable failures with growing delays, honours
 * Retry-After, polls the cancel callback and wraps the final failure in an IOException. Each
 * attempt opens its own response through OpenResponse and streams it with Receive. JSON payloads
 * are validated inside the delegate, so a malformed body counts as a retryable failure. Archives
 * are extracted into a private workspace and then swapped into place, keeping the previous copy as
 * a backup until publication succeeds.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenneBex.io
{
    internal static class FeedTransfer
    {
        /// <summary>
        /// A null callback means the operation cannot be cancelled. Run's catch filter does not
        /// match OperationCanceledException, so cancellation passes straight out.
        /// </summary>
        private static void CheckCancelled(Func<bool> cancelled)
        {
            if (cancelled != null && cancelled())
            {
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Builds the short reason used in logs and in the final IOException message. HTTP
        /// responses give their numeric status, other web errors give the WebExceptionStatus name,
        /// and the other known types give a fixed phrase.
        /// </summary>
        private static string Failure(Exception ex)
        {
            WebException web = ex as WebException;
            HttpWebResponse response = web == null ? null : web.Response as HttpWebResponse;
            if (response != null)
            {
                return "HTTP " + ((int)response.StatusCode);
            }
            if (web != null)
            {
                return web.Status.ToString();
            }
            if (ex is JsonException)
            {
                return "invalid JSON";
            }
            if (ex is InvalidDataException)
            {
                return "invalid response: " + FeedLog.Safe(ex.Message);
            }
            if (ex is TimeoutException)
            {
                return "download time limit exceeded";
            }
            return ex.GetType().Name;
        }

        /// <summary>
        /// Server responses are retried only for 408, 429 and 5xx, so a 404 fails at once. Without
        /// a response, any web, I/O, data, JSON or timeout failure is retried. That includes the
        /// size and validation errors raised by Receive and by the Get methods.
        /// </summary>
        private static bool Retryable(Exception ex)
        {
            WebException web = ex as WebException;
            HttpWebResponse response = web == null ? null : web.Response as HttpWebResponse;
            if (response != null)
            {
                int status = (int)response.StatusCode;
                return status == 408 || status == 429 || status >= 500;
            }
            return ex is WebException || ex is IOException || ex is InvalidDataException || ex is JsonException || ex is TimeoutException;
        }

        /// <summary>
        /// Attempts are numbered from 1 and passed to the action for its progress text. The catch
        /// also admits non-retryable WebExceptions so they are logged, their response is closed and
        /// they are rethrown as IOException. Every other exception type, including cancellation,
        /// propagates unchanged.
        /// </summary>
        private static T Run<T>(Func<int, T> action, TransferPolicy policy, Action<string> report, Func<bool> cancelled)
        {
            string requestId = Guid.NewGuid().ToString("N").Substring(0, 12);
            string context = "request=" + requestId + " operation=" + policy.Operation + " host=" + policy.Host;
            Stopwatch total = Stopwatch.StartNew();
            for (int attempt = 1; ; attempt++)
            {
                CheckCancelled(cancelled);
                try
                {
                    T value = action(attempt);
                    if (attempt > 1)
                    {
                        FeedLog.Info("transfer.recovered", context + " attempts=" + attempt + " elapsedMs=" + total.ElapsedMilliseconds);
                    }
                    return value;
                }
                catch (Exception ex) when (Retryable(ex) || ex is WebException)
                {
                    string reason = Failure(ex);
                    bool retryable = Retryable(ex);
                    WebException web = ex as WebException;
                    // Linear backoff capped at 30 s. With RetryDelayMs=2000, the waits after
                    // attempts 1, 2 and 3 are 2000, 4000 and 6000 ms.
                    int delay = Math.Min(30000, policy.RetryDelayMs * attempt);
                    HttpWebResponse response = web == null ? null : web.Response as HttpWebResponse;
                    int retryAfter;
                    // A positive integer Retry-After, in seconds, replaces the backoff and is
                    // still capped: "5" gives 5000 ms and "120" gives 30000 ms. HTTP-date values
                    // fail TryParse and keep the backoff.
                    if (response != null && int.TryParse(response.Headers["Retry-After"], out retryAfter) && retryAfter > 0)
                    {
                        delay = (int)Math.Min(30000L, retryAfter * 1000L);
                    }
                    if (web != null && web.Response != null)
                    {
                        // Closing the error response frees its connection before the method waits
                        // or gives up.
                        web.Response.Close();
                    }
                    if (!retryable || attempt >= policy.Attempts)
                    {
                        FeedLog.Error("transfer.failed", ex, context + " attempts=" + attempt + " elapsedMs=" + total.ElapsedMilliseconds + " reason=" + reason);
                        throw new IOException("Transfer failed after " + attempt + " attempts: " + reason + ".");
                    }
                    FeedLog.Warn("transfer.retry", context + " attempt=" + attempt + "/" + policy.Attempts + " waitMs=" + delay + " reason=" + reason);
                    if (report != null)
                    {
                        // User-facing retry message, passed to the caller's report callback.
                        report("Lần " + attempt + "/" + policy.Attempts + ": " + reason + "; đang thử lại...");
                    }
                    // Sleeps in slices of at most 100 ms, so a cancellation is noticed within
                    // about that time instead of after the full delay.
                    Stopwatch waited = Stopwatch.StartNew();
                    while (waited.ElapsedMilliseconds < delay)
                    {
                        CheckCancelled(cancelled);
                        Thread.Sleep((int)Math.Max(1, Math.Min(100, delay - waited.ElapsedMilliseconds)));
                    }
                }
            }
        }

        /// <summary>
        /// Updates the same instance that was passed in. Operation is set only when it is empty,
        /// while Host is always overwritten from the URL to give log context.
        /// </summary>
        private static TransferPolicy Context(TransferPolicy policy, string url, string operation)
        {
            policy = policy ?? new TransferPolicy();
            if (string.IsNullOrEmpty(policy.Operation))
            {
                policy.Operation = operation;
            }
            Uri uri;
            policy.Host = Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.Host : "invalid-url";
            return policy;
        }

        /// <summary>
        /// Follows redirects by hand so each hop can be checked. Only http and https targets are
        /// allowed, a step from https down to http is refused, and Location is resolved against the
        /// current URL so relative values work. Requests are made at hops 0 through 4; a redirect
        /// received at hop 4 throws, so at most four redirects are followed. Any status below 300,
        /// or 400 and above, is returned to the caller as is.
        /// </summary>
        private static HttpWebResponse OpenResponse(string url, TransferPolicy policy)
        {
            Uri current;
            if (!Uri.TryCreate(url, UriKind.Absolute, out current)
                || (current.Scheme != Uri.UriSchemeHttp && current.Scheme != Uri.UriSchemeHttps))
            {
                throw new InvalidDataException("Unsupported data URL.");
            }
            for (int hop = 0; ; hop++)
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(current);
                // Raises the per-host connection limit to at least 6 and never lowers a higher
                // one.
                request.ServicePoint.ConnectionLimit = Math.Max(6, request.ServicePoint.ConnectionLimit);
                request.Timeout = policy.TimeoutMs;
                request.ReadWriteTimeout = policy.TimeoutMs;
                request.AllowAutoRedirect = false;
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                int status = (int)response.StatusCode;
                if (status < 300 || status >= 400)
                {
                    return response;
                }
                string location = response.Headers["Location"];
                response.Close();
                Uri next;
                if (hop == 4 || !Uri.TryCreate(current, location, out next)
                    || ((next.Scheme != Uri.UriSchemeHttp && next.Scheme != Uri.UriSchemeHttps)
                        || (current.Scheme == Uri.UriSchemeHttps && next.Scheme != Uri.UriSchemeHttps)))
                {
                    throw new InvalidDataException("Unsafe or excessive data URL redirects.");
                }
                current = next;
            }
        }

        /// <summary>
        /// Makes two size checks. The declared ContentLength rejects an oversize body before
        /// reading; it is -1 when unknown, so that check is then skipped. The running total catches
        /// bodies that stream past maxBytes. DownloadLimitMs bounds the whole transfer and is
        /// checked after each chunk, while TimeoutMs bounds each individual read.
        /// </summary>
        private static void Receive(string url, Stream target, long maxBytes, TransferPolicy policy, Action<string> report,
            Func<bool> cancelled, int attempt)
        {
            Stopwatch watch = Stopwatch.StartNew();
            using (HttpWebResponse response = OpenResponse(url, policy))
            using (Stream source = response.GetResponseStream())
            {
                if (response.ContentLength > maxBytes)
                {
                    throw new InvalidDataException("Response exceeds size limit.");
                }
                byte[] buffer = new byte[65536];
                // Starting at -1000 makes the first chunk report immediately; after that, reports
                // come at most once per second.
                long total = 0, lastReported = -1000;
                int count;
                while ((count = source.Read(buffer, 0, buffer.Length)) != 0)
                {
                    CheckCancelled(cancelled);
                    if (watch.ElapsedMilliseconds > policy.DownloadLimitMs)
                    {
                        throw new TimeoutException();
                    }
                    total += count;
                    if (total > maxBytes)
                    {
                        throw new InvalidDataException("Response exceeds size limit.");
                    }
                    target.Write(buffer, 0, count);
                    if (report != null && watch.ElapsedMilliseconds - lastReported >= 1000)
                    {
                        // Sizes are shown in MiB with one decimal, so 3,145,728 bytes prints as
                        // 3.0.
                        string expected = response.ContentLength > 0
                            ? " / " + (response.ContentLength / 1048576.0).ToString("F1", CultureInfo.InvariantCulture) + " MB" : " MB";
                        report("Lần " + attempt + "/" + policy.Attempts + ": " + (total / 1048576.0).ToString("F1", CultureInfo.InvariantCulture) + expected);
                        lastReported = watch.ElapsedMilliseconds;
                    }
                }
                // A zero-byte body fails unless AllowEmptyText is set. When a length was declared,
                // a short body also fails, so a connection dropped mid-transfer is retried instead
                // of accepted.
                if ((total == 0 && !policy.AllowEmptyText) || (response.ContentLength >= 0 && total != response.ContentLength))
                {
                    throw new InvalidDataException("Empty or incomplete response: received=" + total + " expected=" + response.ContentLength);
                }
            }
        }

        /// <summary>
        /// Buffers up to 32 MiB in memory and decodes it as UTF-8. It strips surrounding whitespace
        /// plus a leading byte order mark or zero-width space, then trims again.
        /// </summary>
        private static string ReadText(string url, TransferPolicy policy, Func<bool> cancelled, int attempt)
        {
            using (MemoryStream target = new MemoryStream())
            {
                Receive(url, target, 33554432, policy, null, cancelled, attempt);
                string content = Encoding.UTF8.GetString(target.ToArray()).Trim().TrimStart('\uFEFF', '\u200B').Trim();
                if (string.IsNullOrWhiteSpace(content) && !policy.AllowEmptyText)
                {
                    throw new InvalidDataException("Empty text response.");
                }
                return content;
            }
        }

        internal static string GetText(string url, TransferPolicy policy = null, Func<bool> cancelled = null)
        {
            policy = Context(policy, url, "text");
            return Run(attempt => ReadText(url, policy, cancelled, attempt), policy, null, cancelled);
        }

        /// <summary>
        /// Accepts a body only when "date" is a string or integer in yyyyMMdd form and "data" is an
        /// object. An empty array in "data" is replaced by an empty object so an empty feed passes,
        /// while a non-empty array is still rejected. Every failure here is an InvalidDataException
        /// or JsonException, so it is retried.
        /// </summary>
        internal static JObject GetRealtime(string url, TransferPolicy policy = null, Func<bool> cancelled = null)
        {
            policy = Context(policy, url, "realtime");
            return Run(delegate (int attempt)
            {
                string json = ReadText(url, policy, cancelled, attempt);
                JObject realtime = JObject.Parse(json);
                DateTime parsedDate;
                JToken date = realtime["date"];
                if (date == null || (date.Type != JTokenType.String && date.Type != JTokenType.Integer)
                    || !DateTime.TryParseExact((string)date, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate))
                {
                    throw new InvalidDataException("Missing realtime date.");
                }
                JArray empty;
                if ((empty = realtime["data"] as JArray) != null && empty.Count == 0)
                {
                    realtime["data"] = new JObject();
                }
                if (!(realtime["data"] is JObject))
                {
                    throw new InvalidDataException("Missing realtime data object.");
                }
                return realtime;
            }, policy, null, cancelled);
        }

        /// <summary>
        /// Requires "next" to be a non-negative integer with no sign or whitespace
        /// (NumberStyles.None), and "data" to be an array. "date" is optional but must be yyyyMMdd
        /// if present. Each item must be an object with a string symbol and numeric open, high,
        /// low, close and volume. The first bad item rejects the whole page.
        /// </summary>
        internal static JObject GetEod(string url, TransferPolicy policy = null, Func<bool> cancelled = null)
        {
            policy = Context(policy, url, "eod-realtime");
            return Run(delegate (int attempt)
            {
                JObject envelope = JObject.Parse(ReadText(url, policy, cancelled, attempt));
                long nextCursor;
                if (envelope["next"] == null || !long.TryParse(envelope["next"].ToString(), NumberStyles.None,
                        CultureInfo.InvariantCulture, out nextCursor) || nextCursor < 0 || !(envelope["data"] is JArray))
                {
                    throw new InvalidDataException("Invalid EOD cursor or data array.");
                }
                DateTime accountingDate;
                if (envelope["date"] != null && !DateTime.TryParseExact(envelope["date"].ToString(), "yyyyMMdd",
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out accountingDate))
                {
                    throw new InvalidDataException("Invalid EOD date.");
                }
                foreach (JToken item in (JArray)envelope["data"])
                {
                    if (!(item is JObject) || item["symbol"] == null || item["symbol"].Type != JTokenType.String)
                    {
                        throw new InvalidDataException("Invalid EOD symbol.");
                    }
                    foreach (string priceField in new string[] { "open", "high", "low", "close", "volume" })
                    {
                        if (item[priceField] == null || (item[priceField].Type != JTokenType.Float
                            && item[priceField].Type != JTokenType.Integer))
                        {
                            throw new InvalidDataException("Missing EOD price fields.");
                        }
                    }
                }
                return envelope;
            }, policy, null, cancelled);
        }

        /// <summary>
        /// Downloads into a uniquely named .tmp file beside the destination; FileMode.Create
        /// truncates it on each attempt, so retries never append. The validate callback runs inside
        /// Run, so a retryable exception it throws causes a fresh download. The file goes to
        /// DataFileIO.CopyHistory only after a successful attempt and one last cancellation check.
        /// The finally removes the temporary file in every outcome. The 30 s timeout default
        /// applies only when no policy is given.
        /// </summary>
        internal static void GetFile(string url, string destination, Action<string> validate = null,
            Func<bool> cancelled = null, TransferPolicy policy = null)
        {
            policy = policy ?? new TransferPolicy { TimeoutMs = 30000 };
            policy = Context(policy, url, "file");
            Directory.CreateDirectory(Path.GetDirectoryName(destination));
            string pending = destination + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                Run<bool>(delegate (int attempt)
                {
                    using (FileStream output = new FileStream(pending, FileMode.Create, FileAccess.Write))
                    {
                        Receive(url, output, 33554432, policy, null, cancelled, attempt);
                    }
                    if (validate != null)
                    {
                        validate(pending);
                    }
                    return true;
                }, policy, null, cancelled);
                CheckCancelled(cancelled);
                DataFileIO.CopyHistory(pending, destination);
            }
            finally
            {
                if (File.Exists(pending))
                {
                    File.Delete(pending);
                }
            }
        }

        /// <summary>
        /// Rejects the whole archive on its first unsafe entry. Unsafe means resolving outside the
        /// staging root (as ../ would), containing a colon, or carrying Unix mode bits in the high
        /// 16 bits of ExternalAttributes that mark a symbolic link (0xA000). Declared sizes may
        /// total at most 4 GiB; the check is written as a subtraction so the running sum cannot
        /// overflow. Afterwards, the archive must contain a top-level folder named after kind.
        /// </summary>
        private static void Extract(string zipPath, string staging, string kind, Func<bool> cancelled)
        {
            string root = Path.GetFullPath(staging);
            string rootPrefix = root + Path.DirectorySeparatorChar;
            long extracted = 0;
            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                if (archive.Entries.Count == 0 || archive.Entries.Count > 100000)
                {
                    throw new InvalidDataException("Invalid archive entry count.");
                }
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    CheckCancelled(cancelled);
                    string relative = entry.FullName.Replace('/', Path.DirectorySeparatorChar);
                    string full = Path.GetFullPath(Path.Combine(staging, relative));
                    if (!full.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase)
                        || relative.Contains(":") || ((entry.ExternalAttributes >> 16) & 0xF000) == 0xA000)
                    {
                        throw new InvalidDataException("Unsafe archive entry.");
                    }
                    if (entry.Length < 0 || entry.Length > 4294967296 - extracted)
                    {
                        throw new InvalidDataException("Archive exceeds extraction limit.");
                    }
                    extracted += entry.Length;
                    // An entry with an empty Name ends in a slash and only creates a directory.
                    if (entry.Name.Length == 0)
                    {
                        Directory.CreateDirectory(full);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(full));
                    using (Stream input = entry.Open())
                    using (FileStream output = new FileStream(full, FileMode.CreateNew, FileAccess.Write))
                    {
                        byte[] buffer = new byte[65536];
                        long written = 0;
                        int count;
                        while ((count = input.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            CheckCancelled(cancelled);
                            written += count;
                            // Each entry's stream is checked against its declared Length both
                            // while reading and at the end. This stops a false header from getting
                            // past the 4 GiB budget.
                            if (written > entry.Length)
                            {
                                throw new InvalidDataException("Invalid archive entry length.");
                            }
                            output.Write(buffer, 0, count);
                        }
                        if (written != entry.Length)
                        {
                            throw new InvalidDataException("Incomplete archive entry.");
                        }
                    }
                }
            }
            if (!Directory.Exists(Path.Combine(staging, kind)))
            {
                throw new InvalidDataException("Archive is missing its expected data directory.");
            }
        }

        /// <summary>
        /// Recursive delete limited to paths strictly below parent; the parent itself fails the
        /// prefix check. A missing directory is a no-op. A reparse point raises an error instead of
        /// being followed, so a junction cannot send the delete somewhere else.
        /// </summary>
        private static void DeleteOwnedDirectory(string path, string parent)
        {
            string root = Path.GetFullPath(parent).TrimEnd(Path.DirectorySeparatorChar);
            if (!Path.GetFullPath(path).StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Refusing to remove a directory outside the download workspace.");
            }
            if (!Directory.Exists(path))
            {
                return;
            }
            if ((File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0)
            {
                throw new IOException("Reparse point in download workspace.");
            }
            foreach (string child in Directory.GetDirectories(path))
            {
                DeleteOwnedDirectory(child, parent);
            }
            foreach (string file in Directory.GetFiles(path))
            {
                File.Delete(file);
            }
            Directory.Delete(path);
        }

        /// <summary>
        /// Only four kind values are accepted, which keeps kind safe to use as a path segment. The
        /// workspace is a fresh .download-kind-GUID folder under tempRoot. The result is published
        /// to tempRoot/kind, and that path is returned.
        /// </summary>
        internal static string GetArchive(string url, string tempRoot, string kind, Action<string> report = null,
            Func<bool> cancelled = null, TransferPolicy policy = null, Action<string, string> prepare = null)
        {
            if (kind != "eod" && kind != "m1" && kind != "intraday" && kind != "MetaStock")
            {
                throw new ArgumentException("Invalid archive kind.");
            }
            CheckCancelled(cancelled);
            policy = policy ?? new TransferPolicy { TimeoutMs = 30000 };
            policy = Context(policy, url, "archive-" + kind);
            Directory.CreateDirectory(tempRoot);
            string work = Path.Combine(tempRoot, ".download-" + kind + "-" + Guid.NewGuid().ToString("N"));
            string destination = Path.Combine(tempRoot, kind), backup = Path.Combine(work, "previous");
            bool published = false;
            // Every attempt recreates only this single payload.zip/unpacked
            // pair, so a retry keeps finite disk use.
            try
            {
                string ready = Run(delegate (int attempt)
                {
                    if (report != null)
                    {
                        report("Lần " + attempt + "/" + policy.Attempts + ": đang kết nối...");
                    }
                    Directory.CreateDirectory(work);
                    string transfer = Path.Combine(work, "payload.zip");
                    string unpacked = Path.Combine(work, "unpacked");
                    // Clears whatever a failed earlier attempt unpacked, because Extract opens its
                    // files with CreateNew.
                    DeleteOwnedDirectory(unpacked, work);
                    Directory.CreateDirectory(unpacked);
                    using (FileStream output = new FileStream(transfer, FileMode.Create, FileAccess.Write))
                    {
                        Receive(url, output, 2147483648, policy, report, cancelled, attempt);
                    }
                    if (report != null)
                    {
                        report("Đang kiểm tra và giải nén...");
                    }
                    Extract(transfer, unpacked, kind, cancelled);
                    string source = Path.Combine(unpacked, kind);
                    // prepare sees the live destination and the fresh source before publication.
                    // It runs inside Run, so a retryable exception from it triggers another
                    // download.
                    if (prepare != null)
                    {
                        prepare(destination, source);
                    }
                    return source;
                }, policy, report, cancelled);

                CheckCancelled(cancelled);
                // Publication swap: the current destination moves into the workspace as the
                // backup, then the new folder moves in. If the second move fails, the backup is
                // moved back before the exception is rethrown.
                DataFileIO.Retry(destination, delegate
                {
                    if (Directory.Exists(destination))
                    {
                        if ((File.GetAttributes(destination) & FileAttributes.ReparsePoint) != 0)
                        {
                            throw new IOException("Reparse point in archive destination.");
                        }
                        Directory.Move(destination, backup);
                    }
                    try
                    {
                        Directory.Move(ready, destination);
                    }
                    catch
                    {
                        if (Directory.Exists(backup))
                        {
                            Directory.Move(backup, destination);
                        }
                        throw;
                    }
                    return true;
                });
                published = true;
                FeedLog.Info("archive.published", "kind=" + kind + " destination=" + destination);
                return destination;
            }
            finally
            {
                // If publication failed and a backup still exists, the workspace is kept, because
                // that backup holds the old data. Otherwise the workspace is deleted, including
                // the backup after a successful publication. Cleanup I/O errors are only reported
                // and do not replace the method's result or exception.
                try
                {
                    if (!published && Directory.Exists(backup))
                    {
                        if (report != null)
                        {
                            report("Cache cũ được giữ trong thư mục dự phòng của lần tải.");
                        }
                    }
                    else
                    {
                        DeleteOwnedDirectory(work, tempRoot);
                    }
                }
                catch (IOException)
                {
                    if (report != null)
                    {
                        report("Không dọn được thư mục tải tạm; dữ liệu gốc được giữ nguyên.");
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // A cleanup permission problem does not change the archive outcome.
                }
            }
        }
    }
}
