/*
 * Checks CommonFunction's MBF, date, time, integer-date and padded-text encodings against
 * hand-worked bytes and MBF round trips.
 */
using System;
using RenneBex.encrypt;
using Xunit;

namespace RenneBex.Tests
{
    public class CommonFunctionTests
    {
        [Fact]
        public void MbfNumbersDatesAndTimesFollowTheMetaStockEncoding()
        {
            // 1.0 in MBF is exponent 0x81 with an empty mantissa; IEEE 1.0 is 0x3F800000.
            Assert.Equal(new byte[] { 0, 0, 0, 0x81 }, CommonFunction.ConvertFloatToMbf4(1f));
            // IEEE -1 is bytes 00 00 80 BF; its sign bit moves to bit 7 of byte 2.
            Assert.Equal(new byte[] { 0, 0, 0x80, 0x81 }, CommonFunction.ieeeFloatToMBFByte(-1f));
            Assert.Equal(new byte[] { 0, 0, 0, 0 }, CommonFunction.ConvertFloatToMbf4(0f));
            foreach (float value in new[] { 0f, -12.35f, 24.7f, 1294.7f, 512000000f })
            {
                // Each value, zero included, must survive the round trip exactly; 11 only labels
                // errors.
                Assert.Equal(value, CommonFunction.ConvertMbf4ToFloat(CommonFunction.ConvertFloatToMbf4(value), 11));
            }
            // Exponent byte 1 minus 2 is -1, which ConvertMbf4ToFloat rejects.
            Assert.Throws<System.IO.InvalidDataException>(() => CommonFunction.ConvertMbf4ToFloat(new byte[] { 1, 2, 3, 1 }, 12, "ACB"));

            Assert.Equal(1240315f, CommonFunction.DateToSingle(new DateTime(2024, 3, 15)));
            Assert.Equal(93000f, CommonFunction.ConvertMbf4ToFloat(CommonFunction.timeToMBFByte("093000"), 13));
            // 20240315 is 0x0134D7BB, stored low byte first.
            Assert.Equal(new byte[] { 0xBB, 0xD7, 0x34, 0x01 }, CommonFunction.IntDateToByte(20240315));
            Assert.Equal(new byte[] { (byte)'A', (byte)'C', (byte)'B', 32, 32 }, CommonFunction.FillString("ACB", 5, 32));
        }
    }
}
