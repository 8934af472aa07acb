using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace PrilaBex
{
    /// <summary>
    /// Encrypt and Decrypt must derive the key in exactly the same way: the same salt, SHA1, 4
    /// iterations, a 32-byte key and this IV. If either side changes alone, the other can no longer
    /// read its output.
    /// </summary>
    class PasswordEncryption
    {
        /// <summary>
        /// This 16-byte IV matches the default 128-bit Rijndael block size.
        /// </summary>
        private static byte[] initVectorBytes = {32, 182, 244, 23, 1, 0, 113, 87, 3, 203, 155, 57, 77, 7, 199, 2};
        /// <summary>
        /// 256 / 8 = 32 key bytes, which makes the cipher AES-256.
        /// </summary>
        private const Int32 key_byte_size = 256/8;

        public static string Encrypt(string text, string password)
        {
            // get salt from password
            byte[] initSaltBytes = Encoding.Unicode.GetBytes(password);
            // The salt depends only on the password, so the same text and password always produce
            // the same ciphertext.
            Array.Reverse(initSaltBytes);

            // get textbytes unicode coding
            byte[] plainTextBytes = Encoding.Unicode.GetBytes(text);

            // Firstly, we must create a password, from the given password 
            // and the salt derived from it.
            PasswordDeriveBytes password_key = new PasswordDeriveBytes(password, initSaltBytes, "SHA1", 4);

            // Use the password to generate pseudo-random bytes for the encryption key.
            byte[] key = password_key.GetBytes(key_byte_size);

            // Create uninitialized Rijndael encryption object.
            RijndaelManaged symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate encryptor from the existing key bytes and initialization 
            // vector. Key size will be defined based on the number of the key 
            // bytes.
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(key, initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memory_stream = new MemoryStream();
  
            // Define cryptographic stream (always use Write mode for encryption).
            CryptoStream crypto_stream = new CryptoStream(memory_stream, encryptor, CryptoStreamMode.Write);

	        // Start encrypting.
            crypto_stream.Write(plainTextBytes, 0, plainTextBytes.Length);
            // This writes the last padded block. Without it, ToArray would miss the final block.
            // With the default PKCS7 padding, a 5-character text (10 UTF-16 bytes) becomes 16
            // bytes, or 24 Base64 characters, and an empty text still yields one 16-byte block.
            crypto_stream.FlushFinalBlock();

            // Convert our encrypted data from a memoryStream into a byte array.
            byte[] cipherTextBytes = memory_stream.ToArray();

            // Close both streams.
            memory_stream.Close();
            crypto_stream.Close();

            // Convert encrypted data into a base64 encoded string.
            string cipher_text = Convert.ToBase64String(cipherTextBytes);

            // The result is Base64 so that it can be stored as text. Decrypt expects exactly this
            // form and throws on anything that is not valid Base64.
            return cipher_text;
        }

        // Decrypts a string using AES 256-bit key.

        public static string Decrypt(string cipher_text, string password)
        {
            // get salt from password
            byte[] initSaltBytes = Encoding.Unicode.GetBytes(password);
            // The salt must be built as in Encrypt, or the key will differ and decryption will
            // fail.
            Array.Reverse(initSaltBytes);

            // decode the base64 cipher text
            byte[] cipherTextBytes = Convert.FromBase64String(cipher_text);
            

            // Use the password to generate pseudo-random bytes for the encryption key.
            PasswordDeriveBytes password_key = new PasswordDeriveBytes(password, initSaltBytes, "SHA1", 4);
            byte[] key = password_key.GetBytes(key_byte_size);

            // Create uninitialized Rijndael encryption object.
            RijndaelManaged symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate decryptor from the existing key bytes and initialization 
            // vector. Key size will be defined based on the number of the key 
            // bytes.
            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(key, initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memory_stream = new MemoryStream(cipherTextBytes);

            // Define cryptographic stream (always use Read mode for decryption).
            CryptoStream crypto_stream = new CryptoStream(memory_stream, decryptor, CryptoStreamMode.Read);

            // Since at this point we don't know what the size of decrypted data
            // will be, allocate the buffor long enough to hold ciphertext;
            // plaintext is never longer than ciphertext.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];

            // Decrypting data and get the count of plain text bytes; a Read may return only part
            // of it, so reading goes on until the stream ends.
            int decryptedByteCount = 0;
            int count;
            while ((count = crypto_stream.Read(plainTextBytes, decryptedByteCount, plainTextBytes.Length - decryptedByteCount)) > 0)
                decryptedByteCount += count;

            // Close both streams.
            memory_stream.Close();
            // Only decryptedByteCount bytes are decoded below, so the unused tail of the buffer is
            // excluded. The decoding uses UTF-16, the same encoding Encrypt used.
            crypto_stream.Close();

            // Convert decrypted data into a string. 
            string decrypted_text = Encoding.Unicode.GetString(plainTextBytes, 0, decryptedByteCount);

            // Return decrypted string.
            return decrypted_text;
        }
    }
}
