/*
 * Encrypts and decrypts byte arrays with the platform's Rijndael cipher, using a key and IV
 * supplied by the caller. Both private helpers push their input through a CryptoStream into a
 * memory buffer and return the buffer's bytes, differing only in the transform they build.
 */
using System.Linq;
using System.Security.Cryptography;
using System.IO;

namespace Ralbevel.ApplicationAssembly
{
    public class Encryption
    {
        public const string c_sCryptKey = "CRYPT_KEY_PLACEHOLDER";
        public Encryption()
        {
        }
        private static byte[] EncryptBytes(byte[] bytContent, byte[] bytKey, byte[] bytIV)
        {
            Rijndael aes = Rijndael.Create();

            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(bytKey, bytIV), CryptoStreamMode.Write))
                {
                    cs.Write(bytContent, 0, bytContent.Length);
                    // Closing flushes the final padded block into ms, and this must happen before
                    // ToArray reads the buffer.
                    cs.Close();
                }
                return ms.ToArray();
            }
        }
        private static byte[] DecryptBytes(byte[] bytEncrypted, byte[] bytKey, byte[] bytIV)
        {
            Rijndael aes = Rijndael.Create();

            using (MemoryStream ms = new MemoryStream())
            {
                // Decryption also uses Write mode, so the ciphertext goes in and the plaintext
                // collects in ms.
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(bytKey, bytIV), CryptoStreamMode.Write))
                {
                    cs.Write(bytEncrypted, 0, bytEncrypted.Length);
                    cs.Close();
                }
                return ms.ToArray();
            }
        }
    }
}
