/*
 * Encrypts UTF-8 text or bytes with an RSA public key given in .NET XML form and decrypts back
 * with the private key, using PKCS#1 v1.5 padding. Long input is split into chunks, each chunk is
 * encrypted on its own, and the ciphertexts are concatenated before Base64 encoding; decryption
 * splits at key-length boundaries to undo this.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Welnolia.Tormetro.Core.Common
{
    /// <summary>
    ///     RSA(PKCS#1)加解密，密钥为 .NET XML 格式；超长数据分块处理，结果为 Base64
    /// </summary>
    internal static class RSACryption
    {
        public static string RSAEncrypt(string xmlPublicKey, string content)
        {
            return RSAEncrypt(xmlPublicKey, Encoding.UTF8.GetBytes(content));
        }

        public static string RSAEncrypt(string xmlPublicKey, byte[] content)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(xmlPublicKey);
                // PKCS#1 v1.5 padding takes 11 bytes, so a 2048-bit key carries 256 − 11 = 245
                // plaintext bytes per chunk; 500 bytes become chunks of 245, 245 and 10, i.e. 768
                // cipher bytes.
                int block = rsa.KeySize / 8 - 11;
                using (var output = new MemoryStream())
                {
                    // Empty content skips the loop and yields an empty Base64 string.
                    for (int offset = 0; offset < content.Length; offset += block)
                    {
                        var part = new byte[Math.Min(block, content.Length - offset)];
                        Buffer.BlockCopy(content, offset, part, 0, part.Length);
                        var encrypted = rsa.Encrypt(part, false);
                        output.Write(encrypted, 0, encrypted.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public static string RSADecrypt(string xmlPrivateKey, string base64)
        {
            var content = Convert.FromBase64String(base64);
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(xmlPrivateKey);
                // Every ciphertext chunk is exactly the key length, so a 2048-bit key reads 256
                // bytes at a time and each read lines up with one encrypted chunk.
                int block = rsa.KeySize / 8;
                using (var output = new MemoryStream())
                {
                    for (int offset = 0; offset < content.Length; offset += block)
                    {
                        var part = new byte[Math.Min(block, content.Length - offset)];
                        Buffer.BlockCopy(content, offset, part, 0, part.Length);
                        var decrypted = rsa.Decrypt(part, false);
                        output.Write(decrypted, 0, decrypted.Length);
                    }
                    return Encoding.UTF8.GetString(output.ToArray());
                }
            }
        }
    }
}
