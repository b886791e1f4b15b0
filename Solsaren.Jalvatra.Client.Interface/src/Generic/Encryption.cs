using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

namespace Solsaren.Jalvatra.Generic
{
    /// <summary>
    /// Encrypts the secrets kept in the configuration (passwords, the Teams client id) with AES-GCM.
    /// A stored value is Base64 of nonce, tag and cipher text, so a value that was not made here
    /// (plain text, a GUID, a changed character) fails to decrypt instead of giving garbage.
    /// </summary>
    public static class Encryption
    {
        private const int KeySize = 32;
        private const int NonceSize = 12;
        private const int TagSize = 16;
        private const int Iterations = 100_000;
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("Solsaren.Jalvatra.Generic.Encryption");
        private static readonly ConcurrentDictionary<int, byte[]> Keys = new();

        public static string Encrypt(string plainText)
        {
            var plain = Encoding.UTF8.GetBytes(plainText);
            var data = new byte[NonceSize + TagSize + plain.Length];
            var nonce = data.AsSpan(0, NonceSize);
            RandomNumberGenerator.Fill(nonce);

            using (var aes = new AesGcm(Key(0), TagSize))
            {
                aes.Encrypt(nonce, plain, data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize));
            }

            return Convert.ToBase64String(data);
        }

        /// <param name="cipherText">A value returned by <see cref="Encrypt"/>.</param>
        /// <param name="keyVersion">The version of the key the value was encrypted with; Encrypt uses 0.</param>
        /// <exception cref="CryptographicException">The value is not a cipher text of this key.</exception>
        public static string Decrypt(string cipherText, int keyVersion = 0)
        {
            byte[] data;
            try
            {
                data = Convert.FromBase64String(cipherText);
            }
            catch (FormatException ex)
            {
                throw new CryptographicException("The value is not an encrypted value.", ex);
            }

            if (data.Length < NonceSize + TagSize)
            {
                throw new CryptographicException("The value is too short to be an encrypted value.");
            }

            var plain = new byte[data.Length - NonceSize - TagSize];
            using (var aes = new AesGcm(Key(keyVersion), TagSize))
            {
                aes.Decrypt(data.AsSpan(0, NonceSize), data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize), plain);
            }

            return Encoding.UTF8.GetString(plain);
        }

        private static byte[] Key(int keyVersion)
        {
            // Each key version derives its own key; derivation is slow on purpose, so each is made once.
            return Keys.GetOrAdd(keyVersion, version => Rfc2898DeriveBytes.Pbkdf2(
                Encoding.UTF8.GetBytes($"Snapper configuration secrets, key {version}"),
                Salt, Iterations, HashAlgorithmName.SHA256, KeySize));
        }
    }
}
