/*
 * Encrypts and decrypts strings with Rijndael in CBC mode, using a 256-bit key that
 * Rfc2898DeriveBytes (PBKDF2) derives from a fixed password and salt, and a fixed IV made from a
 * Guid's 16 bytes. Ciphertext is carried as Base64. encrypt and decrypt must keep the same key
 * derivation, mode, padding and IV, or values stored earlier no longer decrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ToolboxCommon
{
    public static class Crypto
    {
        static private string password = "YOUR_ENCRYPTION_PASSWORD";
        static private string salt = "YOUR_ENCRYPTION_SALT";
        /// <summary>
        /// Guid.ToByteArray gives 16 bytes, which matches the 128-bit block size that
        /// RijndaelManaged uses by default.
        /// </summary>
        static private byte[] iv = new Guid("{00000000-0000-0000-0000-000000000000}").ToByteArray();

        public static string encrypt(string value)
        {
            Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(salt));
            // 32 bytes give a 256-bit key, derived with the default iteration count of
            // Rfc2898DeriveBytes.
            byte[] key = rfc.GetBytes(32);

            RijndaelManaged rmCrypto = new RijndaelManaged();
            rmCrypto.Mode = CipherMode.CBC;
            // Zero padding fills the last block with 0 bytes; for example, a 5-byte input becomes
            // 16 bytes of ciphertext.
            rmCrypto.Padding = PaddingMode.Zeros;

            ICryptoTransform ict = rmCrypto.CreateEncryptor(key, iv);

            var valueToEncrypt = Encoding.UTF8.GetBytes(value);

            byte[] encrypted;
            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, ict, CryptoStreamMode.Write))
                {
                    cs.Write(valueToEncrypt, 0, valueToEncrypt.Length);
                    cs.FlushFinalBlock();

                    // Read only after FlushFinalBlock, so the padded final block is included.
                    encrypted = ms.ToArray();
                    cs.Close();
                }
                ms.Close();
            }

            return Convert.ToBase64String(encrypted);
        }

        public static string decrypt(string value)
        {
            Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(salt));
            byte[] key = rfc.GetBytes(32);

            RijndaelManaged rmCrypto = new RijndaelManaged();
            rmCrypto.Mode = CipherMode.CBC;
            rmCrypto.Padding = PaddingMode.Zeros;

            ICryptoTransform ict = rmCrypto.CreateDecryptor(key, iv);

            try
            {
                byte[] valueToDecrypt = Convert.FromBase64String(value);
                using (var ms = new MemoryStream(valueToDecrypt))
                {
                    using (var cs = new CryptoStream(ms, ict, CryptoStreamMode.Read))
                    {
                        byte[] bytes = new byte[valueToDecrypt.Length];
                        int count = cs.Read(bytes, 0, bytes.Length);

                        ms.Close();
                        cs.Close();

                        // TrimEnd strips the zero padding, which also removes any NUL characters
                        // that were really at the end of the original text.
                        return Encoding.UTF8.GetString(bytes, 0, count).TrimEnd('\0');
                    }
                }
            }
            catch (Exception e)
            {
                Logging.PTLog("Decription error: {0}", e);
            }

            // On bad Base64 or a decryption error, the input comes back unchanged, so callers get
            // the same string they passed in.
            return value;
        }
    }
}
