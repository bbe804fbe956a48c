using RenneBex.io;
using System;
using System.IO;
using System.Text;

namespace RenneBex.encrypt
{
    /// <summary>
    /// The number and field encodings of the MetaStock price, MASTER and XMASTER files: 4-byte
    /// Microsoft Binary Format (MBF) floats, dates, times and fixed-width text.
    /// </summary>
    public static class CommonFunction
    {
        /// <summary>
        /// IEEE single to MBF: the exponent moves to byte 3 (biased by 2 more), the sign to bit 7
        /// of byte 2. Zero and the IEEE subnormals give 0.
        /// </summary>
        public static byte[] ConvertFloatToMbf4(float value)
        {
            byte[] ieee = BitConverter.GetBytes(value);
            int exponent = ((ieee[3] & 0x7F) << 1) | (ieee[2] >> 7);
            byte[] mbf = new byte[4];
            if (exponent == 0)
            {
                return mbf;
            }
            if (exponent + 2 > 255)
            {
                throw new InvalidDataException("Value out of MBF range: " + value);
            }
            mbf[0] = ieee[0];
            mbf[1] = ieee[1];
            mbf[2] = (byte)((ieee[3] & 0x80) | (ieee[2] & 0x7F));
            mbf[3] = (byte)(exponent + 2);
            return mbf;
        }

        public static byte[] ieeeFloatToMBFByte(float value)
        {
            return ConvertFloatToMbf4(value);
        }

        /// <summary>
        /// MBF to IEEE single. place (and symbol) only name the field in the error thrown for
        /// bytes that have no IEEE single value.
        /// </summary>
        public static float ConvertMbf4ToFloat(byte[] mbf, int place, string symbol = "")
        {
            if (mbf == null || mbf.Length < 4)
            {
                throw new InvalidDataException("Short MBF value at place " + place + " " + symbol);
            }
            if (mbf[3] == 0)
            {
                return 0;
            }
            int exponent = mbf[3] - 2;
            if (exponent <= 0)
            {
                throw new InvalidDataException("Invalid MBF value at place " + place + " " + symbol);
            }
            byte[] ieee = new byte[4];
            ieee[0] = mbf[0];
            ieee[1] = mbf[1];
            ieee[2] = (byte)(((exponent & 1) << 7) | (mbf[2] & 0x7F));
            ieee[3] = (byte)((mbf[2] & 0x80) | (exponent >> 1));
            return BitConverter.ToSingle(ieee, 0);
        }

        /// <summary>
        /// The MetaStock date: 2024-03-15 gives 1240315.
        /// </summary>
        public static float DateToSingle(DateTime date)
        {
            return (date.Year - 1900) * 10000 + date.Month * 100 + date.Day;
        }

        public static byte[] timeToMBFByte(string hhmmss)
        {
            return ConvertFloatToMbf4(int.Parse(hhmmss, System.Globalization.CultureInfo.InvariantCulture));
        }

        public static void replaceByte(ref byte[] target, byte[] source, int offset)
        {
            Array.Copy(source, 0, target, offset, source.Length);
        }

        public static byte[] readBytesFromFiles(string path, int count, int offset)
        {
            using (BinaryReader reader = new BinaryReader(DataFileIO.OpenRead(path)))
            {
                byte[] data = new byte[count];
                reader.BaseStream.Seek(offset, SeekOrigin.Begin);
                reader.Read(data, 0, count);
                return data;
            }
        }

        /// <summary>
        /// ASCII bytes of text, cut to length or padded with the pad byte.
        /// </summary>
        public static byte[] FillString(string text, int length, int pad)
        {
            byte[] result = new byte[length];
            for (int i = 0; i < length; i++)
            {
                result[i] = (byte)pad;
            }
            byte[] ascii = Encoding.ASCII.GetBytes(text ?? "");
            Array.Copy(ascii, 0, result, 0, Math.Min(length, ascii.Length));
            return result;
        }

        /// <summary>
        /// The yyyyMMdd date as the 4-byte little-endian integer XMASTER stores.
        /// </summary>
        public static byte[] IntDateToByte(int yyyyMMdd)
        {
            return new byte[] { (byte)yyyyMMdd, (byte)(yyyyMMdd >> 8), (byte)(yyyyMMdd >> 16), (byte)(yyyyMMdd >> 24) };
        }
    }
}
