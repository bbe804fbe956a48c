/*
 * Plain mutable holder for a price file's count, first and last date, last time and length.
 */
using System.Collections.Concurrent;

namespace RenneBex.io
{
    internal sealed class PriceFileResult
    {
        internal int Count;
        internal int FirstDate;
        internal int LastDate;
        internal int LastTime;
        internal long Length;
    }
}
