/*
 * A batch of per-symbol open, high, low, close and whole-number volume rows, alongside a long next
 * value.
 */
using System.Collections.Generic;

namespace RenneBex.objects
{
    public class EODClass
    {
        public long next;
        public List<EODItem> data;

    }
    public class EODItem
    {
        public string symbol;
        public float open;
        public float high;
        public float low;
        public float close;
        public long volume;
    }
}
