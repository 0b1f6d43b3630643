namespace NorsaLix.BaseKit.Utils.Miscellaneous
{
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Wrapper for a simple one-digit checksum
    /// </summary>
    public static class SimpleCRC
    {
        /// <summary>
        /// Checks the one-digit checksum for the given device UUIDs. 
        /// UUIDs are supposed to be appended with a one-digit checksum seperated by a comma.
        /// </summary>
        /// <returns>The UUIDs without their checksums, or null if any checksum does not match.</returns>
        /// <param name="crcString">String of UUIDs each supposed to have a one-digit checksum.</param>
        public static string CheckAndStripChecksum(string crcString, char separator = ',')
        {
            if (crcString == null)
            {
                return null;
            }
            string[] split = crcString.Split(separator);
            string results = string.Empty;
            foreach (string item in split)
            {
                // The last character of each item is its check digit. It is compared with the
                // computed digit, and the remaining characters are the id.
                if (item.Length > 0 && GetChecksum_DigitCode128(item.Remove(item.Length - 1, 1)).ToString().Last() == item.Last())
                {
                    results += item.Substring(0, item.Length - 1) + separator;
                }
                else
                {
                    results = null;
                    break;
                }
            }
            // After a full pass every item has added a trailing separator, which is cut off here.
            // A mismatch leaves results null.
            if (!string.IsNullOrEmpty(results))
            {
                return results.Remove(results.Length - 1);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Weighted sum in the style of Code 128. Each character's ASCII code minus 32 is weighted
        /// 1 at even and 3 at odd positions, summed modulo 103, and the last decimal digit is
        /// returned. For "AB": 33*1 + 34*3 = 135, 135 % 103 = 32, result 2. Empty input returns 0.
        /// </summary>
        public static int GetChecksum_DigitCode128(string sourceString)
        {
            long lCheckSum = 0;

            if(!string.IsNullOrEmpty(sourceString))
            {
                for (int i = 0; i < sourceString.Length; i++)
                {
                    // Non-ASCII characters encode as '?'. Characters below a space make
                    // Convert.ToByte throw OverflowException.
                    byte arCode = Encoding.GetEncoding("ASCII").GetBytes(sourceString.Substring(i, 1))[0];
                    arCode = Convert.ToByte(arCode - Convert.ToByte(32));
                    int mutliply;
                    if ((i + 1) % 2 == 0)
                    {
                        mutliply = 3;
                    }
                    else
                    {
                        mutliply = 1;
                    }
                    lCheckSum = (lCheckSum + mutliply * arCode) % 103;
                }
            }

            return (int)(lCheckSum % ((long)10));
        }
    }
}
