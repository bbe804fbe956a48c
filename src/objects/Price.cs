/*
 * One bar of float open, hight, close, low and volume plus its time; the constructor's parameter
 * order puts close before low, so callers must match it.
 */
using System;

namespace RenneBex.objects
{
    public class Price
    {
        public float open;
        public float hight;
        public float close;
        public float low;
        public float volume;
        public DateTime time = DateTime.Now;
        public Price(float open, float hight, float close, float low, float volume, DateTime time)
        {
            this.open = open;
            this.hight = hight;
            this.close = close;
            this.low = low;
            this.volume = volume;
            this.time = time;
        }
    }
}
