using System;
using System.Text;

namespace Cryptographys
{
    public class Cryptography
    {
        /// <summary>
        /// Returns the device connection string that the configuration stores Base64-encoded.
        /// </summary>
        public static string Decrypt_BioStar(string strEncrypted, string strKey)
        {
            // strEncrypted must be valid Base64, or Convert.FromBase64String throws
            // FormatException; the bytes are read as UTF-8.
            return Encoding.UTF8.GetString(Convert.FromBase64String(strEncrypted));
        }
    }
}
