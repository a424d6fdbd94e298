/*
 * Decrypts a byte array with DES using the fixed key and IV shared with EncryptedFileWriter and
 * LicenseMessageListener, and returns the result as UTF-8 text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Cysavan.Net.Internal.Licensing
{
    internal static class StringDecryptor
    {
        public static string Decrypt(byte[] data)
        {
            try
            {
                byte[] key = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
                byte[] iv = new byte[] { 0x08, 0x07, 0x06, 0x05, 0x04, 0x03, 0x02, 0x01 };

                using (DESCryptoServiceProvider provider = new DESCryptoServiceProvider())
                {
                    ICryptoTransform decryptor = provider.CreateDecryptor(key, iv);
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
                }
            }
            catch
            {
                // Any failure here, such as a length that is not a multiple of eight or bad
                // padding, gives an empty string instead of an exception.
                return String.Empty;
            }
        }
    }
}
