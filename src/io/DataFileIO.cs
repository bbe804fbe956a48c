/*
 * Serializes and retries file work on history data: every operation runs inside Retry, which locks
 * a per-path object and repeats the action on selected sharing errors. Copies and whole-file
 * rewrites land in a uniquely named .tmp sibling, which File.Replace or File.Move swaps in and a
 * finally block deletes if a step fails. Write patches the file in place instead.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;

namespace RenneBex.io
{
    internal sealed class TransferPolicy
    {
        internal string Operation;
        internal string Host;
        internal bool AllowEmptyText;
        /// <summary>
        /// Unless reassigned, a policy allows 3 attempts and the millisecond values start at 15000,
        /// 1000 and 600000.
        /// </summary>
        internal int Attempts = 3, TimeoutMs = 15000, RetryDelayMs = 1000, DownloadLimitMs = 600000;
    }

    internal static class DataFileIO
    {
        /// <summary>
        /// Keys compare case-insensitively, so differently cased spellings of one full path share a
        /// single gate.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> Gates = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Example: ("data", "VNM", ".DAT") gives data\VNM.DAT; the checks reject blank names, ".",
        /// ".." and names with invalid filename characters, and the extension match is
        /// case-sensitive.
        /// </summary>
        internal static string HistorySource(string directory, string symbol, string extension)
        {
            if (string.IsNullOrWhiteSpace(symbol) || symbol.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || symbol == "." || symbol == "..")
            {
                throw new InvalidDataException("Invalid history symbol filename.");
            }

            if (extension != ".DAT" && extension != ".MWD")
            {
                throw new ArgumentException("Invalid history extension.");
            }

            return Path.Combine(directory, symbol + extension);
        }

        internal static T Retry<T>(string path, Func<T> action)
        {
            object gate = Gates.GetOrAdd(Path.GetFullPath(path), _ => new object());
            lock (gate)
            {
                for (int attempt = 0; attempt < 8; attempt++)
                {
                    try
                    {
                        return action();
                    }
                    catch (IOException ex)
                    {
                        // The low 16 bits of HResult hold the Win32 code; only 32, 33 and 1175 are
                        // retried, and any other code or a failure on the eighth attempt is logged
                        // and rethrown.
                        int code = ex.HResult & 0xffff;
                        if ((code != 32 && code != 33 && code != 1175) || attempt == 7)
                        {
                            FeedLog.Error("file.failed", ex, "file=" + Path.GetFileName(path) + " attempts=" + (attempt + 1));
                            throw;
                        }
                        FeedLog.Warn("file.retry", "file=" + Path.GetFileName(path) + " attempt=" + (attempt + 1) + "/8 win32=" + code + " waitMs=" + Math.Min(1000, 100 * (attempt + 1)));
                        // Waits 100 ms, then 200, and so on up to 700 ms before the eighth try,
                        // still holding the lock, so other callers on this path wait too.
                        Thread.Sleep(Math.Min(1000, 100 * (attempt + 1)));
                    }
                }
                // Reached only if the loop ends without returning or throwing, which the attempt
                // == 7 check prevents.
                throw new IOException();
            }
        }

        /// <summary>
        /// Returns false when source is missing; otherwise it copies into a temp file beside
        /// destination under the source's gate, then swaps that file in under destination's gate.
        /// </summary>
        internal static bool CopyHistory(string source, string destination)
        {
            if (!File.Exists(source))
            {
                return false;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(destination));
            string pending = destination + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                Retry(source, () => { File.Copy(source, pending, true); return true; });
                Retry(destination, () =>
                {
                    if (File.Exists(destination))
                    {
                        File.Replace(pending, destination, null);
                    }
                    else
                    {
                        File.Move(pending, destination);
                    }
                    return true;
                });
                return true;
            }
            finally
            {
                if (File.Exists(pending))
                {
                    File.Delete(pending);
                }
            }
        }

        internal static FileStream OpenRead(string path)
        {
            // Only opening is locked and retried; the caller must dispose the stream, and the
            // share mode lets others write, replace or delete the file meanwhile.
            return Retry(path, () => new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete));
        }

        /// <summary>
        /// A negative offset truncates first, so offset -1 with 4 bytes leaves exactly those 4
        /// bytes; otherwise bytes are overwritten from offset and the rest of the file is kept.
        /// </summary>
        internal static void Write(string path, long offset, byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            Retry(path, () =>
            {
                using (var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
                {
                    if (offset < 0)
                    {
                        stream.SetLength(0);
                    }
                    stream.Position = Math.Max(0, offset);
                    stream.Write(bytes, 0, bytes.Length);
                }
                return true;
            });
        }

        /// <summary>
        /// A retry re-reads the file and calls change again, so change must tolerate repeated
        /// calls; OpenRead re-enters this same lock on the same thread.
        /// </summary>
        internal static void Transform(string path, Func<byte[], byte[]> change)
        {
            Retry(path, () =>
            {
                byte[] old;
                using (var stream = OpenRead(path))
                {
                    // Throws OverflowException past int.MaxValue bytes; Read may return less than
                    // asked, so the loop continues, and a zero read means the file shrank.
                    old = new byte[checked((int)stream.Length)];
                    int total = 0;
                    while (total < old.Length)
                    {
                        int read = stream.Read(old, total, old.Length - total);
                        if (read == 0)
                        {
                            throw new EndOfStreamException();
                        }
                        total += read;
                    }
                }
                // change may edit old in place and return it, so the comparison uses this copy; an
                // unchanged result skips the write.
                byte[] before = (byte[])old.Clone();
                byte[] changed = change(old);
                if (before.SequenceEqual(changed))
                {
                    return true;
                }
                string pending = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
                try
                {
                    File.WriteAllBytes(pending, changed);
                    File.Replace(pending, path, null);
                }
                finally
                {
                    if (File.Exists(pending))
                    {
                        File.Delete(pending);
                    }
                }
                return true;
            });
        }

        /// <summary>
        /// The temp file is written before the gate is taken, so only the swap is locked and
        /// retried.
        /// </summary>
        internal static void ReplaceContents(string path, byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string pending = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                File.WriteAllBytes(pending, bytes);
                Retry(path, () =>
                {
                    if (File.Exists(path))
                    {
                        File.Replace(pending, path, null);
                    }
                    else
                    {
                        File.Move(pending, path);
                    }
                    return true;
                });
            }
            finally
            {
                if (File.Exists(pending))
                {
                    File.Delete(pending);
                }
            }
        }
    }
}
