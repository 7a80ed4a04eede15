/*
 * Keeps the user's own service connections as a JSON list in one AES-encrypted file under the
 * resource folder. Every public CustomServicesSaver method reads the whole list through
 * ReadAllServicesSaveData, changes it in memory and writes the whole list back through wiretFile,
 * so no state is kept between calls. Entries are matched by a PersistentKey built from their Name.
 * Failures to read, parse or write are caught and come back as false or as an invalid key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace BelbeRio.Model.DataPersistence
{
    // 存储自定义的数据连接，每次修改数据连接时保存
    public class CustomServicesSaveData
    {
        /// <summary>
        /// Name, Url, ServicesType and Version have no setters, so Newtonsoft fills them on load
        /// through this constructor by matching parameter names to the JSON property names.
        /// </summary>
        public CustomServicesSaveData(string name, string url, string servicesType, string version)
        {
            Name = name;
            Url = url;
            ServicesType = servicesType;
            Version = version;
        }

        public string Name { get; }
        public string Url { get; }
        public string ServicesType { get; }
        public string Version { get; }
        public string Key { get; set; }

        // 鉴权信息可以为空
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// JsonIgnore keeps the key out of the file. It is rebuilt from Name on each access, so
        /// entries with the same Name share one key.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public PersistentKey DataSaveKey => new PersistentKey(Name);
    }

    public class PersistentKey
    {
        public PersistentKey(string name)
        {
            KeyId = name;
        }
        public string KeyId { get; set; }
        public bool IsValid() => KeyId.Length > 0;
        /// <summary>
        /// This overloads object.Equals rather than overriding it, so only direct calls compare by
        /// KeyId.
        /// </summary>
        public bool Equals(PersistentKey other) => this.KeyId == other.KeyId;
        public static PersistentKey InValidSaveKey() => new PersistentKey("");
    }

    public class CustomServicesSaver
    {
        private static double SaveVersionNumber = 1.0;

        static string jsonFileName = "CustomServices.txt";

        /// <summary>
        /// This is plain string concatenation, so the resource path must already end with a
        /// directory separator.
        /// </summary>
        static string getFilePath()
        {
            return ResourceFilePath.GetResourceFilePath() + jsonFileName;
        }

        /// <summary>
        /// Serializes the full list and overwrites the file. Any exception from serializing or
        /// encrypting is swallowed and returned as false.
        /// </summary>
        static bool wiretFile(IList<CustomServicesSaveData> saveDataList)
        {
            string jsonString;
            try
            {
                jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(saveDataList);
                EncryptConfig.encryptAndSaveToFile(jsonString, getFilePath());
            }
            catch(Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Appends without looking for an entry with the same name, so saving one name twice stores
        /// two entries. A failed read or write returns the empty, invalid key.
        /// </summary>
        public static PersistentKey Save(CustomServicesSaveData servicesSaveData)
        {
            IList<CustomServicesSaveData> list;
            if(!ReadAllServicesSaveData(out list))
                return PersistentKey.InValidSaveKey();

            list.Add(servicesSaveData);

            if(wiretFile(list))
                return servicesSaveData.DataSaveKey;

            return PersistentKey.InValidSaveKey();
        }

        /// <summary>
        /// Replaces every matching entry, not just the first. It then moves the caller's key to the
        /// new data's name even when nothing matched, and rewrites the file either way. Example:
        /// modifying "A" with data named "B" leaves persistentKey holding "B".
        /// </summary>
        public static bool Modify(ref PersistentKey persistentKey, CustomServicesSaveData saveData)
        {
            IList<CustomServicesSaveData> list;
            if (!ReadAllServicesSaveData(out list))
                return false;

            // 修改
            for (int i = 0; i < list.Count; ++i)
            {
                if (list[i].DataSaveKey.Equals(persistentKey))
                {
                    list[i] = saveData;
                }
            }
            persistentKey = saveData.DataSaveKey;

            return wiretFile(list);
        }

        public static bool Remove(PersistentKey saveKey)
        {
            IList<CustomServicesSaveData> list;
            if(!ReadAllServicesSaveData(out list))
                return false;

            CustomServicesSaveData removeData = null;
            foreach(CustomServicesSaveData element in list) 
            {
                if(element.DataSaveKey.Equals(saveKey)) 
                {
                    removeData = element;
                    break;
                }
            }

            // If nothing matched, removeData is null and List.Remove finds nothing, so the
            // unchanged list is written back and the method can still return true.
            list.Remove(removeData);

            return wiretFile(list);
        }

        public static bool RemoveAll()
        {
            IList<CustomServicesSaveData> list;
            if (!ReadAllServicesSaveData(out list))
                return false;

            list.Clear();

            return wiretFile(list);
        }

        public static bool Get(PersistentKey saveKey, out CustomServicesSaveData retSaveData)
        {
            retSaveData = null;
            IList<CustomServicesSaveData> saveDataList;
            if (!ReadAllServicesSaveData(out saveDataList))
                return false;

            // The loop does not stop at a match, so when keys repeat, the last matching entry is
            // returned.
            foreach(var save in saveDataList)
            {
                if(save.DataSaveKey.Equals(saveKey))
                {
                    retSaveData = save;
                }
            }

            return retSaveData != null;
        }

        public static bool Get(string name, out CustomServicesSaveData retSaveData)
        {
            retSaveData = null;
            IList<CustomServicesSaveData> saveDataList;
            if (!ReadAllServicesSaveData(out saveDataList))
                return false;

            foreach (var save in saveDataList)
            {
                // This is an ordinal, case-sensitive name comparison, and here too the last match
                // wins.
                if (save.Name.Equals(name))
                {
                    retSaveData = save;
                }
            }

            return retSaveData != null;
        }

        public static bool ReadAllServicesSaveData(out IList<CustomServicesSaveData> savedServicesList)
        {
            savedServicesList = null;
            try 
            {
                string filePath = getFilePath();
                // Creating an empty file first sends a missing file on to the decrypt step instead
                // of failing on FileMode.Open.
                if (!File.Exists(filePath))  // 不存在则新建
                    File.Create(filePath).Dispose();
                string jsonString = null;
                EncryptConfig.decryptAndPrintContent(getFilePath(), ref jsonString);

                savedServicesList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CustomServicesSaveData>>(jsonString);
                
                // Content that deserializes to null becomes an empty list, so whenever true is
                // returned the list is not null.
                if (savedServicesList == null)
                    savedServicesList = new List<CustomServicesSaveData>();
            }
            catch(Exception ex) 
            { 
                // On this path savedServicesList is still null, so callers must check the return
                // value before using the list.
                return false;
            }

            return true;
        }
    }
}
