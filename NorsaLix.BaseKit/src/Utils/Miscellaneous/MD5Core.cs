using System.Security.Cryptography;
using System.Text;

namespace NorsaLix.BaseKit.Utils.Miscellaneous
{
    /// <summary>
    /// MD5 digests used as cache and file keys.
    /// </summary>
    public static class MD5Core
    {
        /// <summary>
        /// The MD5 of the UTF-8 bytes as 32 upper-case hex digits, e.g. "" gives
        /// D41D8CD98F00B204E9800998ECF8427E. Stored cache names depend on it, so it must not change.
        /// </summary>
        public static string GetHashString(string input)
        {
            byte[] hash;
            using (var md5 = MD5.Create())
            {
                hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? string.Empty));
            }

            var hex = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
            {
                hex.Append(b.ToString("X2"));
            }
            return hex.ToString();
        }
    }
}
