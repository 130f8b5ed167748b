/*
 * Encrypts and decrypts UTF-8 strings with DES and carries the ciphertext as Base64; both
 * directions derive the key the same way and share one IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EvmeRen.Util
{
    public static class CryptoUtil
    {
        /// <summary>
        /// Serves as the IV for both methods, so decryption only restores the text when encryption
        /// used the same bytes.
        /// </summary>
        private static byte[] Keys = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public static string EncryptDES(string encryptString, string encryptKey)
        {
            // Uses the first 8 key characters; a shorter key makes Substring throw, and those
            // characters must encode to exactly 8 UTF-8 bytes for DES.
            byte[] rgbKey = Encoding.UTF8.GetBytes(encryptKey.Substring(0, 8));
            byte[] rgbIV = Keys;
            byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
            DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            // Pads and writes the last block, so a 5-byte input yields one 8-byte block, which is
            // 12 Base64 characters.
            cStream.FlushFinalBlock();
            return Convert.ToBase64String(mStream.ToArray());
        }

        public static string DecryptDES(string decryptString, string decryptKey)
        {
            try
            {
                byte[] rgbKey = Encoding.UTF8.GetBytes(decryptKey.Substring(0, 8));
                byte[] rgbIV = Keys;
                byte[] inputByteArray = Convert.FromBase64String(decryptString);
                var dCSP = new DESCryptoServiceProvider();
                var mStream = new MemoryStream();
                var cStream = new CryptoStream(mStream, dCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch
            {
                // Invalid Base64, a short key or a padding error from a wrong key all return the
                // input unchanged.
                return decryptString;
            }
        }
    }
}
