using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;

namespace ZwUpdateHost.Model {
    /// <summary>
    /// The report of an installed update that is sent to the server's upload address.
    /// </summary>
    [DataContract]
    public class UploadInfo {
        [DataMember] public DateTime date;
        [DataMember] public string product;
        [DataMember] public string version;

        public string ToJson() {
            using(MemoryStream stream = new MemoryStream()) {
                new DataContractJsonSerializer(typeof(UploadInfo)).WriteObject(stream, this);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static UploadInfo FromJson(string json) {
            using(MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json))) {
                return (UploadInfo)new DataContractJsonSerializer(typeof(UploadInfo)).ReadObject(stream);
            }
        }

        /// <summary>AES-CBC of the UTF-8 text, as Base64; a key of another length than 16 or 24 bytes is cut or padded to 32.</summary>
        public static string Encrypt(string text, string key, string iv) {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            if(keyBytes.Length != 16 && keyBytes.Length != 24) {
                Array.Resize(ref keyBytes, 32);
            }
            using(Aes aes = Aes.Create())
            using(ICryptoTransform encryptor = aes.CreateEncryptor(keyBytes, Encoding.UTF8.GetBytes(iv))) {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }

    /// <summary>
    /// Keeps the report to upload in UploadInfo.json of the work folder.
    /// </summary>
    public class UploadInfoOperator {
        public static UploadInfoOperator Instance { get; } = new UploadInfoOperator();

        private string InfoFile => Path.Combine(LocalConfig.Instance.WorkFolder, "UploadInfo.json");

        /// <summary>The stored report, or null when there is none to read.</summary>
        public UploadInfo UpLoadInfo {
            get {
                try {
                    return UploadInfo.FromJson(File.ReadAllText(InfoFile));
                }
                catch(Exception) {
                    return null;
                }
            }
        }

        public void SetUpLoadInfo(string info) {
            Directory.CreateDirectory(LocalConfig.Instance.WorkFolder);
            File.WriteAllText(InfoFile, info);
        }
    }
}
