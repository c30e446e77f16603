using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PelvoNo
{
    /// <summary>
    /// The text form of the program's file encryption (MomentumTools.EncryptFile), and bcrypt
    /// checks of the passwords DBUtils.CheckLogin compares.
    /// </summary>
    public static class EncryptionUtils
    {
        /// <summary>
        /// The text encrypted as EncryptFile encrypts a file, in Base64.
        /// </summary>
        public static string EncryptString(string strText)
        {
            using (var rijndael = new RijndaelManaged { KeySize = 256, BlockSize = 128, Padding = PaddingMode.PKCS7 })
            {
                var deriveBytes = new Rfc2898DeriveBytes("ProtectProtectProtectProtectProtect", new UnicodeEncoding().GetBytes("SALT_PLACEHOLDER"));
                rijndael.Key = deriveBytes.GetBytes(rijndael.KeySize / 8);
                rijndael.IV = deriveBytes.GetBytes(rijndael.BlockSize / 8);
                using (var output = new MemoryStream())
                {
                    using (var crypto = new CryptoStream(output, rijndael.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(strText);
                        crypto.Write(bytes, 0, bytes.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        /// <summary>
        /// Whether strHash is a bcrypt hash of strText; false for anything that is not a bcrypt
        /// hash.
        /// </summary>
        public static bool VerifyBCrypt(string strText, string strHash)
        {
            try
            {
                return BCrypt.Net.BCrypt.Verify(strText, strHash);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
