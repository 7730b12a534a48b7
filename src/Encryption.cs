/*
 * Both methods turn the key string into the same two 32-byte keys through DeriveKeys, one for AES
 * and one for HMAC-SHA256, so a text decrypts only under the key string it was made with. The
 * encrypted bytes are laid out as the 16-byte IV, then the cipher text, then the 32-byte tag, and
 * DecryptString splits them by these fixed sizes. Decryption checks the tag over IV and cipher
 * text first and runs AES only when it matches, so a wrong key or a changed text fails there
 * instead of giving garbled text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MyTube6
{
    /// <summary>
    /// Encrypts the texts that the program keeps in the registry (profile access, portal logins).
    /// AES keyed by the key string, with a random IV and an HMAC over IV and cipher text, as Base64.
    /// DecryptString throws on text that EncryptString did not make with the same key.
    /// </summary>
    public static class Encryption
    {
        private static readonly byte[] c_Salt = Encoding.ASCII.GetBytes("MyTube6.Encryption");
        /// <summary>
        /// Matches the AES block size, so the IV from GenerateIV is this long and DecryptString can
        /// split it off by this count.
        /// </summary>
        private const int c_iIvSize = 16;
        /// <summary>
        /// Length in bytes of an HMAC-SHA256 result.
        /// </summary>
        private const int c_iTagSize = 32;

        public static string EncryptString(string plainText, string key)
        {
            byte[] aesKey, macKey;
            DeriveKeys(key, out aesKey, out macKey);

            using (Aes aes = Aes.Create())
            {
                // A 32-byte key selects AES-256.
                aes.Key = aesKey;
                aes.GenerateIV();

                // The IV goes first so that the tag computed below covers it together with the
                // cipher text.
                MemoryStream oStream = new MemoryStream();
                oStream.Write(aes.IV, 0, aes.IV.Length);
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                    // With the default PKCS7 padding the cipher text is the plain text rounded up
                    // to the next multiple of 16 and at least 16 bytes: 5 bytes give 16, exactly
                    // 16 give 32, an empty string gives one block.
                    byte[] cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
                    oStream.Write(cipherBytes, 0, cipherBytes.Length);
                }

                using (HMACSHA256 hmac = new HMACSHA256(macKey))
                {
                    // ToArray holds the IV and cipher text written so far, and the tag is appended
                    // after them; for 5 plain bytes that is 16 + 16 + 32 = 64 bytes, or 88 Base64
                    // characters.
                    byte[] tag = hmac.ComputeHash(oStream.ToArray());
                    oStream.Write(tag, 0, tag.Length);
                }
                return Convert.ToBase64String(oStream.ToArray());
            }
        }

        public static string DecryptString(string cipherText, string key)
        {
            byte[] aesKey, macKey;
            DeriveKeys(key, out aesKey, out macKey);

            byte[] data = Convert.FromBase64String(cipherText);
            // The smallest valid result is IV, one cipher block and tag, 16 + 16 + 32 = 64 bytes.
            if (data.Length < c_iIvSize + 16 + c_iTagSize)
            {
                throw new CryptographicException("The text is too short to be encrypted.");
            }

            // Everything before the tag, the bytes that EncryptString fed to the HMAC.
            int iSignedLength = data.Length - c_iTagSize;
            using (HMACSHA256 hmac = new HMACSHA256(macKey))
            {
                byte[] tag = hmac.ComputeHash(data, 0, iSignedLength);
                // Every tag byte is compared and the differences are ORed together, so the loop
                // takes the same steps whether the first or the last byte differs.
                int iDiff = 0;
                for (int i = 0; i < c_iTagSize; i++)
                {
                    iDiff |= tag[i] ^ data[iSignedLength + i];
                }
                if (iDiff != 0)
                {
                    throw new CryptographicException("The text was not encrypted with this key.");
                }
            }

            using (Aes aes = Aes.Create())
            {
                aes.Key = aesKey;
                byte[] iv = new byte[c_iIvSize];
                Array.Copy(data, iv, c_iIvSize);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    // Only the bytes between the IV and the tag are decrypted, iSignedLength - 16
                    // of them.
                    byte[] plainBytes = decryptor.TransformFinalBlock(data, c_iIvSize, iSignedLength - c_iIvSize);
                    return Encoding.UTF8.GetString(plainBytes);
                }
            }
        }

        /// <summary>
        /// Derives the cipher key and the HMAC key from the key string.
        /// </summary>
        private static void DeriveKeys(string key, out byte[] aesKey, out byte[] macKey)
        {
            // PBKDF2 with a fixed salt and 1000 iterations yields the same bytes for the same key
            // string each time, which is what lets DecryptString rebuild the keys.
            using (Rfc2898DeriveBytes oDerive = new Rfc2898DeriveBytes(key, c_Salt, 1000))
            {
                aesKey = oDerive.GetBytes(32);
                // The second GetBytes call continues the derived stream, so the MAC key is the
                // next 32 bytes and differs from the AES key; swapping the two calls would swap
                // the keys and make texts already stored undecryptable.
                macKey = oDerive.GetBytes(32);
            }
        }
    }
}
