/*
 * Checks that Encryption.Encrypt returns text unlike its input, which Decrypt turns back with or
 * without the extra 0 argument, and that Decrypt throws on plain or altered text.
 */
using System.Security.Cryptography;
using Solsaren.Jalvatra.Generic;
using Xunit;

namespace Snapper.Tests.Configuration
{
    /// <summary>
    /// The secrets the configuration stores: the Teams client id and the hub and SharePoint passwords.
    /// </summary>
    public class EncryptionTests
    {
        [Fact]
        public void StoredSecret_DecryptsToWhatWasEncrypted_AndAnythingElseIsRefused()
        {
            const string clientId = "6e3b3f54-4a8c-4b1e-9f3c-2f0d6b1a7c55";

            var stored = Encryption.Encrypt(clientId);

            Assert.NotEqual(clientId, stored);
            Assert.Equal(clientId, Encryption.Decrypt(stored));
            Assert.Equal(clientId, Encryption.Decrypt(stored, 0));
            Assert.Throws<CryptographicException>(() => Encryption.Decrypt(clientId));
            var changed = stored.ToCharArray();
            // The character at index 20 swaps between 'A' and 'B', so it always changes; ThrowsAny
            // also accepts types derived from CryptographicException.
            changed[20] = changed[20] == 'A' ? 'B' : 'A';
            Assert.ThrowsAny<CryptographicException>(() => Encryption.Decrypt(new string(changed)));
        }
    }
}
