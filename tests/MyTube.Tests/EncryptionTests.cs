/*
 * Tests Encryption.EncryptString and DecryptString with a fixed key. Text must decrypt back
 * unchanged. DecryptString must throw on text it did not produce, on empty input, on a wrong key
 * and on a single altered bit.
 */
using System;
using MyTube6;
using Xunit;

namespace MyTube.Tests
{
    public class EncryptionTests
    {
        const string c_sKey = "CRYPT_KEY_PLACEHOLDER";

        [Fact]
        public void EncryptedTextDecryptsToTheSameText()
        {
            // The en dash and umlaut make the round trip cover characters outside ASCII.
            string sPlain = "ftp://profiles.localhost/Video/ – Käse";
            string sCipher = Encryption.EncryptString(sPlain, c_sKey);

            Assert.NotEqual(sPlain, sCipher);
            Assert.Equal(sPlain, Encryption.DecryptString(sCipher, c_sKey));
        }

        [Fact]
        public void DecryptStringRefusesTextItDidNotMake()
        {
            string sCipher = Encryption.EncryptString("user", c_sKey);

            // plain registry text, as InitProfileSearch may read it
            Assert.ThrowsAny<Exception>(() => Encryption.DecryptString("ftp://profiles.localhost/", c_sKey));
            Assert.ThrowsAny<Exception>(() => Encryption.DecryptString("", c_sKey));
            // another key
            Assert.ThrowsAny<Exception>(() => Encryption.DecryptString(sCipher, "another key"));
            // a changed byte
            byte[] data = Convert.FromBase64String(sCipher);
            // XOR with 1 flips the lowest bit of the middle byte; for a 32-byte cipher that is
            // index 16.
            data[data.Length / 2] ^= 1;
            Assert.ThrowsAny<Exception>(() => Encryption.DecryptString(Convert.ToBase64String(data), c_sKey));
        }
    }
}
