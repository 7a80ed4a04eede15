/*
 * Encrypts a string to a file and decrypts it back with AES, using a key and IV built from two
 * static strings. Both methods derive these bytes the same way, which is what lets a file written
 * by one be read by the other.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BelbeRio.Model.DataPersistence
{
    public class EncryptConfig
    {
        static string EncryptKey = "<ENCRYPT_KEY>";
        static string EncryptIv = "<ENCRYPT_IV>";

        public static void encryptAndSaveToFile(string fileContent, string outputFilePath)
        {
            // 加密密钥和初始向量
            byte[] key = Encoding.UTF8.GetBytes(EncryptKey);
            // Resize pads with zero bytes or truncates to exactly 32 bytes, giving an AES-256 key
            // whatever the string's length.
            System.Array.Resize(ref key, 32);
            byte[] iv = Encoding.UTF8.GetBytes(EncryptIv);
            // The IV must be 16 bytes, the AES block size.
            System.Array.Resize(ref iv, 16);

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = key;
                aesAlg.IV = iv;

                // 创建加密器
                using (FileStream fsOutput = new FileStream(outputFilePath, FileMode.Create))
                {
                    using (ICryptoTransform encryptor = aesAlg.CreateEncryptor())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(fsOutput, encryptor, CryptoStreamMode.Write))
                        {
                            // Disposing the writer flushes it and closes the CryptoStream, which
                            // then writes the final padded block. The output is complete only
                            // because of this nesting order.
                            using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                            {
                                swEncrypt.Write(fileContent);
                            }
                        }
                    }
                }
            }
        }

        public static void decryptAndPrintContent(string inputFilePath, ref string fileContent)
        {
            // 加密密钥和初始向量
            byte[] key = Encoding.UTF8.GetBytes(EncryptKey);
            System.Array.Resize(ref key, 32);
            byte[] iv = Encoding.UTF8.GetBytes(EncryptIv);
            System.Array.Resize(ref iv, 16);


            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = key;
                aesAlg.IV = iv;

                // 创建解密器
                using (FileStream fsInput = new FileStream(inputFilePath, FileMode.Open))
                {
                    using (ICryptoTransform decryptor = aesAlg.CreateDecryptor())
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(fsInput, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            {
                                // StreamWriter writes UTF-8 by default and StreamReader reads
                                // UTF-8 by default, so the text round-trips unchanged.
                                fileContent = srDecrypt.ReadToEnd();
                            }
                        }
                    }
                }
            }
        }
    }
}
