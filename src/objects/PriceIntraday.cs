/*
 * Keeps an intraday tick as four strings and packs it into a 16-byte record through CommonFunction
 * helpers: date at offset 0, time at 4, price at 8 and volume at 12.
 */
using RenneBex.encrypt;
using System;

namespace RenneBex.objects
{
    public class PriceIntraday
    {
        public string currentDateStr, timeStr, priceStr, volumesStr;
        public PriceIntraday(string currentDateStr, string timeStr, string priceStr, string volumesStr)
        {
            this.currentDateStr = currentDateStr;
            this.timeStr = timeStr;
            this.priceStr = priceStr;
            this.volumesStr = volumesStr;
        }

        public byte[] getBytes()
        {
            // currentDateStr must match yyyyMMdd exactly or ParseExact throws FormatException.
            var t = DateTime.ParseExact(currentDateStr,"yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
            var barData = new byte[16];

            CommonFunction.replaceByte(ref barData, CommonFunction.ConvertFloatToMbf4(CommonFunction.DateToSingle(t)), 0);
            CommonFunction.replaceByte(ref barData, CommonFunction.timeToMBFByte(timeStr), 4);
            // Price and volume parse with en-US rules, so the decimal separator is a period on any
            // machine, and "1,5" would read as 15.
            CommonFunction.replaceByte(ref barData, CommonFunction.ieeeFloatToMBFByte(float.Parse(priceStr, System.Globalization.CultureInfo.GetCultureInfo("en-US"))), 8);
            CommonFunction.replaceByte(ref barData, CommonFunction.ieeeFloatToMBFByte(float.Parse(volumesStr, System.Globalization.CultureInfo.GetCultureInfo("en-US"))), 12);
            return barData;
        }
    }
}
