/*
 * Turns objects into URL-encoded tokens and back, using AES in CBC mode with PKCS7 padding over
 * their JSON form. In every method the key is the UTF-8 bytes of the given string. Encrypt pairs
 * with the string-based Decrypt overload; both use an all-zero IV. The EncryptedData overload
 * instead takes its IV from a hex string carried with the ciphertext.
 */
using Com.Brimedor.Domains.Models.Request;
using Newtonsoft.Json;
using System.Net;
using System.Security.Cryptography;

namespace Com.Brimedor.Infrastructure.Helpers
{
    public static class EncryptionHelper
    {
        public static T Decrypt<T>(this EncryptedData encryptedData, string secretKey)
        {
            // AES accepts only 16, 24 or 32 key bytes, so a secret whose UTF-8 length is anything
            // else makes the Key assignment throw.
            byte[] key = System.Text.Encoding.UTF8.GetBytes(secretKey);
            // The IV arrives as hex; 32 hex characters yield the 16 bytes AES requires.
            byte[] iv = StringToByteArray(encryptedData.Iv);

            using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
            {
                aes.Key = key;
                aes.IV = iv;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                using (var msDecrypt = new MemoryStream(Convert.FromBase64String(encryptedData.Token)))
                using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                using (var srDecrypt = new StreamReader(csDecrypt))
                {
                    string decryptedString = srDecrypt.ReadToEnd();
                    T decryptedObj = JsonConvert.DeserializeObject<T>(decryptedString);
                    return decryptedObj;
                }
            }
        }

        /// <summary>
        /// Encrypt produces Base64 and then URL-encodes it, so pass decode = true when the token
        /// still carries that encoding (for example %2B standing for +). A token the framework has
        /// already decoded must not be decoded again, because UrlDecode turns + into a space and
        /// breaks the Base64.
        /// </summary>
        public static T Decrypt<T>(this string token, string secretKey, bool decode = false)
        {
            if(decode)
                token = WebUtility.UrlDecode(token);
            byte[] key = System.Text.Encoding.UTF8.GetBytes(secretKey);
            byte[] iv = new byte[16];

            using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
            {
                aes.Key = key;
                aes.IV = iv;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                using (var msDecrypt = new MemoryStream(Convert.FromBase64String(token)))
                using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                using (var srDecrypt = new StreamReader(csDecrypt))
                {
                    string decryptedString = srDecrypt.ReadToEnd();
                    T decryptedObj = JsonConvert.DeserializeObject<T>(decryptedString);
                    return decryptedObj;
                }
            }
        }
        public static string Encrypt<T>(this T obj, string secretKey)
        {
            string myJson = JsonConvert.SerializeObject(obj);
            byte[] key = System.Text.Encoding.UTF8.GetBytes(secretKey);
            byte[] iv = new byte[16];

            using (System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;

                var crypto_transform = aes.CreateEncryptor(aes.Key, aes.IV);

                using (var memory_stream = new MemoryStream())
                {
                    // The writer and the crypto stream must be disposed before ToArray so that the
                    // final padded block is flushed. ToArray still works on the MemoryStream after
                    // it is closed.
                    using (var crypto_stream = new CryptoStream(memory_stream, crypto_transform, CryptoStreamMode.Write))
                    {
                        using (var stream_writer = new StreamWriter(crypto_stream))
                        {
                            stream_writer.Write(myJson);
                        }
                    }

                    return   WebUtility.UrlEncode(Convert.ToBase64String(memory_stream.ToArray()));
                }
            }
        }

        private static byte[] StringToByteArray(string hex)
        {
            // Each pair of hex digits becomes one byte; for example "0aff" gives 0x0A and 0xFF. An
            // odd length makes the last Substring call throw.
            int length = hex.Length;
            byte[] bytes = new byte[length / 2];
            for (int i = 0; i < length; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return bytes;
        }
    }
}
