/*
 * Converts text to and from Base64 with raw RSA under a Base64-encoded public key. Both directions
 * parse the key as SubjectPublicKeyInfo. They then run the bytes through an unpadded RsaEngine
 * block by block, since one RSA operation takes at most one key-sized block. Encryption turns
 * UTF-8 text into Base64 ciphertext. Decryption reverses the format with the engine in decrypt
 * mode, still under the public key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Welnolia.Tormetro.Core.License
{
    /// <summary>
    /// 证书大学问，证书分为许多种
    /// 不同编码的私钥证书，不同编码的公钥证书，只有加密解密方式和编码方式相匹配的才能解密/加密成功。
    /// </summary>
    internal class RsaBase64Helper
    {
        #region 关于公钥证书

        /// <summary>
        /// 采用base64编码的公钥匙对象转换
        /// 编码方式是 base64
        /// </summary>
        /// <param name="publicKeyBase64String"> 公钥base64编码字符串</param>
        /// <returns>公钥对象</returns>
        private static AsymmetricKeyParameter ConvertBase64StringToPublicKey(string publicKeyBase64String)
        {
            // PKCS1 的 PEM 公钥证书: 内容是 RSAPublicKey ASN.1。
            // PKCS8 的 PEM 公钥证书: 内容是 SubjectPublicKeyInfo ASN.1 ，这里证书反编码方式就是 PKCS8 格式
            var obj = Convert.FromBase64String(publicKeyBase64String);
            // Parses the DER bytes; GetInstance fails if the ASN.1 structure is not a
            // SubjectPublicKeyInfo.
            Asn1Object Asn1Object = Asn1Object.FromByteArray(obj);
            var pkinfo = SubjectPublicKeyInfo.GetInstance(Asn1Object);
            AsymmetricKeyParameter pubKey = PublicKeyFactory.CreateKey(pkinfo);
            // The cast throws InvalidCastException when the key is not RSA, so only RSA public
            // keys get through.
            return (RsaKeyParameters)pubKey;
        }

        #endregion

        #region 公钥证书相关操作

        /// <summary>
        /// 解密base64编码过后的字符串
        /// </summary>
        /// <param name="encryptionString">base64编码的密文</param>
        /// <param name="publicKeyBase64String">公钥base64编码字符串</param>
        /// <returns></returns>
        public static string DecryptByPublicKey(string encryptionString, string publicKeyBase64String)
        {
            //用公钥转换成RSA密钥格式
            AsymmetricKeyParameter publicKey = ConvertBase64StringToPublicKey(publicKeyBase64String);
            // RsaEngine only performs modular exponentiation, so applying the public exponent
            // inverts a block that was raised with the matching private exponent.
            return Decrypt(encryptionString, publicKey);
        }

        /// <summary>
        /// 字节流解密统一方法
        /// </summary>
        /// <param name="encryptionContext"></param>
        /// <param name="decryptKey"></param>
        /// <returns></returns>
        static string Decrypt(String encryptionContext, AsymmetricKeyParameter decryptKey)
        {
            // The input must be Base64 of whole ciphertext blocks, in the layout that Encryption
            // produces.
            var data = Convert.FromBase64String(encryptionContext);

            IAsymmetricBlockCipher cipher = new RsaEngine();//不带填充的RSA
            cipher.Init(false, decryptKey);

            // In decrypt mode the input block is the full modulus length, for example 256 bytes
            // for a 2048-bit key, one byte more than the encrypt side.
            int inputBlockSize = cipher.GetInputBlockSize();

            // Example: 768 ciphertext bytes with 256-byte blocks give cnt = 3; empty input gives
            // cnt = 0 and an empty string.
            int cnt = (int)Math.Ceiling(data.Length * 1.0 / inputBlockSize);

            List<byte> decryptedFile = new List<byte>();//分段解密

            for (int i = 0; i < cnt; i++)
            {
                // Math.Min trims the last block to the bytes that remain, and each block's output
                // is appended in order.
                decryptedFile.AddRange(cipher.ProcessBlock(data,
                                                           inputBlockSize * i,
                                                           Math.Min(inputBlockSize, data.Length - inputBlockSize * i)));
            }

            // The decrypted bytes are read as UTF-8, matching what Encryption feeds in.
            return Encoding.UTF8.GetString(decryptedFile.ToArray());
        }

        #endregion



        #region 公钥证书相关操作

        /// <summary>
        /// 公钥加密的字符串
        /// </summary>
        /// <param name="context">上下文内容、内容</param>
        /// <param name="publicKeyBase64String">公钥base64编码字符串</param>
        /// <returns></returns>
        public static string EncryptionByPublicKey(string context, string publicKeyBase64String)
        {
            AsymmetricKeyParameter publicKey = ConvertBase64StringToPublicKey(publicKeyBase64String);
            return Encryption(context, publicKey);
        }

        /// <summary>
        /// 内容加密过后的字符串
        /// </summary>
        /// <param name="context"></param>
        /// <param name="encryptionKey"></param>
        /// <returns></returns>
        static string Encryption(String context, AsymmetricKeyParameter encryptionKey)
        {
            var data = Encoding.UTF8.GetBytes(context);

            IAsymmetricBlockCipher cipher = new RsaEngine();//不带填充的RSA
            cipher.Init(true, encryptionKey);

            // In encrypt mode the block is one byte shorter than the modulus, for example 255
            // bytes for a 2048-bit key, so each block's value stays below the modulus.
            int inputBlockSize = cipher.GetInputBlockSize();
            // Example: 600 UTF-8 bytes with 255-byte blocks give cnt = 3, in blocks of 255, 255
            // and 90 bytes.
            int cnt = (int)Math.Ceiling(data.Length * 1.0 / inputBlockSize);

            List<byte> encryptedFile = new List<byte>();//分段加密

            for (int i = 0; i < cnt; i++)
            {
                // Each block comes out as a full modulus-length ciphertext block. So 600 plaintext
                // bytes become 768 ciphertext bytes, which Decrypt splits back at 256.
                encryptedFile.AddRange(cipher.ProcessBlock(data,
                                                           inputBlockSize * i,
                                                           Math.Min(inputBlockSize, data.Length - inputBlockSize * i)));
            }

            // The blocks are joined with no separator and Base64-encoded as one string.
            return Convert.ToBase64String(encryptedFile.ToArray());
        }

        #endregion
    }
}
