/*
 * Reads GIS attribute data stored in the working drawing and caches the results in static
 * properties that later calls depend on. GetTableHeader loads the field-name list, and both XData
 * readers keep only fields in that list, so it has to run before GetEntitiesXData or
 * GetFidFieldData. GetFidHandleMapping parses an FID-to-handle Xrecord, then EstablishMapping
 * walks model space to turn each handle range into object ids. GetFidFieldData reads the XData of
 * the first entity of each FID in that map. Coordinate-system text is written and read as its own
 * named Xrecord.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Geometry;

namespace BelbeRio.Utility
{
    public class ZwDatabaseHelper
    {
        /// <summary>
        /// Field names from the header Xrecord. It stays null until GetTableHeader finds one, and
        /// the XData readers call Contains on it.
        /// </summary>
        private static List<string> m_strFieldsTable = null;
        /// <summary>
        /// Attribute rows of field name to value text, replaced as a whole by each XData read.
        /// </summary>
        private static List<OrderedDictionary> m_srcFieldsData = null;
        private static List<string> m_appNames = null;
        /// <summary>
        /// FID to model-space object ids, kept in ascending FID order by the SortedDictionary.
        /// </summary>
        private static SortedDictionary<long, List<ObjectId>> m_fidToObjectIdMap = null;
        /// <summary>
        /// FIDs as decimal strings, in the order they appear in the mapping Xrecord.
        /// </summary>
        private static List<string> m_fidList = null;

        /// <summary>
        /// 获取所有App应用程序名称
        /// </summary>
        public static void GetAppNames()
        {
            // Keeps names that contain the prefix anywhere, not only at the start. AppNames is
            // left unchanged if the table cannot be opened.
            Database db = HostApplicationServices.WorkingDatabase;

            using (Transaction tran = db.TransactionManager.StartTransaction())
            {
                RegAppTable rat = tran.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                if (null != rat)
                {
                    List<string> lstAppName = new List<string>();
                    foreach (ObjectId id in rat)
                    {
                        RegAppTableRecord rar = tran.GetObject(id, OpenMode.ForRead) as RegAppTableRecord;
                        if (null != rar)
                        {
                            string prefix = "ZWGIS_";
                            string appName = rar.Name;
                            if (appName.Contains(prefix))
                            {
                                lstAppName.Add(appName);
                            }
                        }

                    }
                    AppNames = lstAppName;
                }
            }
        }
        /// <summary>
        /// 获取表头
        /// </summary>
        /// <param name="dictName"></param>
        /// <param name="xrcdName"></param>
        public static void GetTableHeader(string dictName, string xrcdName)
        {
            //去除app 前缀得到配置数据
            string prefix = "ZWGIS_";
            // Everything after the first occurrence of the prefix is kept, e.g. ZWGIS_ROADS
            // becomes ROADS; a name without the prefix is used as is.
            if (xrcdName.Contains(prefix))
            {
                xrcdName = xrcdName.Substring(xrcdName.IndexOf(prefix) + prefix.Length);
            }

            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tran = db.TransactionManager.StartTransaction())
            {
                DBDictionary dbNamed = tran.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
                if (null != dbNamed)
                {
                    // dictName names a sub-dictionary of the named objects dictionary, which holds
                    // one Xrecord per stripped name.
                    if (dbNamed.Contains(dictName))
                    {
                        ObjectId dictID = dbNamed.GetAt(dictName);
                        DBDictionary gisDict = dictID.GetObject(OpenMode.ForRead) as DBDictionary;
                        if (null != gisDict && gisDict.Contains(xrcdName))
                        {
                            ObjectId xrecordID = gisDict.GetAt(xrcdName);
                            Xrecord xrcd = xrecordID.GetObject(OpenMode.ForRead) as Xrecord;
                            if (null != xrcd)
                            {
                                TypedValue[] values = xrcd.Data.AsArray();
                                List<string> strTable = new List<string>();
                                foreach (TypedValue tv in values)
                                {
                                    // Group code 300 marks an arbitrary text string; values with
                                    // other codes are skipped.
                                    if (300 == tv.TypeCode)
                                    {
                                        strTable.Add((string)tv.Value);
                                    }
                                }
                                // Replaced only when the Xrecord is found; otherwise the previous
                                // header list stays in place.
                                strFieldTable = strTable;

                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 获取 ZWGISIDMAPPING 字典所有数据
        /// </summary>
        /// <param name="xrcdName"></param>
        public static void GetFidHandleMapping(string xrcdName)
        {
            string dictionary = "ZWGISIDMAPPING";

            //去除app 前缀得到配置数据
            string prefix = "ZWGIS_";
            if (xrcdName.Contains(prefix))
            {
                xrcdName = xrcdName.Substring(xrcdName.IndexOf(prefix) + prefix.Length);
            }

            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tran = db.TransactionManager.StartTransaction())
            {
                DBDictionary dbNamed = tran.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
                if (null != dbNamed)
                {
                    //读取ZWGISIDMAPPING字典中关于fid映射关系的值
                    if (dbNamed.Contains(dictionary))
                    {
                        ObjectId dictID = dbNamed.GetAt(dictionary);
                        DBDictionary gisDict = dictID.GetObject(OpenMode.ForRead) as DBDictionary;
                        if (null != gisDict && gisDict.Contains(xrcdName))
                        {
                            ObjectId xrecordID = gisDict.GetAt(xrcdName);
                            Xrecord xrcd = xrecordID.GetObject(OpenMode.ForRead) as Xrecord;
                            if (null != xrcd)
                            {
                                List<string> lstFid = new List<string>();
                                SortedDictionary<long, List<Handle>> fidHandleMap = new SortedDictionary<long, List<Handle>>();

                                TypedValue[] values = xrcd.Data.AsArray();
                                values.GetEnumerator();
                                // Expected layout per feature: a 300 string "FID", a 160 code
                                // holding the 64-bit FID, a 300 string "ENTHANDLE", then one or
                                // two 300 hex handle strings giving a start handle and an optional
                                // end handle.
                                for (int i = 0, Length = values.Length; i < Length; i++)
                                {
                                    TypedValue tv = values[i];
                                    if (300 == tv.TypeCode && "FID" == (string)tv.Value)
                                    {
                                        i++;
                                        tv = values[i];
                                        if (160 == tv.TypeCode)
                                        {
                                            //fid
                                            long fid = (long)tv.Value;
                                            List<Handle> lstHandles = new List<Handle>();
                                            i++;
                                            tv = values[i];
                                            if (300 == tv.TypeCode && "ENTHANDLE" == (string)tv.Value)
                                            {
                                                i++;
                                                tv = values[i];
                                                if (300 == tv.TypeCode && "FID" != (string)tv.Value)
                                                {
                                                    // Handles are stored as hexadecimal text, e.g. "2A"
                                                    // parses to 42.
                                                    Handle hd = new Handle(long.Parse((string)tv.Value, NumberStyles.AllowHexSpecifier));
                                                    lstHandles.Add(hd);
                                                }
                                                // The next string counts as the end handle only if
                                                // it is not the next "FID" marker. Advancing i past
                                                // it lets the loop's own increment land on the
                                                // following marker.
                                                if (Length > i + 1)
                                                {
                                                    tv = values[i + 1];
                                                    if (300 == tv.TypeCode && "FID" != (string)tv.Value)
                                                    {
                                                        i++;
                                                        Handle hd = new Handle(long.Parse((string)tv.Value, NumberStyles.AllowHexSpecifier));
                                                        lstHandles.Add(hd);
                                                    }
                                                }
                                            }
                                            // An FID with no handle is left out of both FidList
                                            // and the map. SortedDictionary.Add throws on an FID
                                            // that appears twice.
                                            if (lstHandles.Any())
                                            {
                                                lstFid.Add(fid.ToString());
                                                fidHandleMap.Add(fid, lstHandles);
                                            }

                                        }
                                    }
                                }
                                // FidList is set before the mapping is built, so it can list FIDs
                                // that end up with no object ids.
                                FidList = lstFid;

                                // The stripped record name also serves as the layer name that
                                // entities must be on.
                                EstablishMapping(xrcdName, fidHandleMap);

                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 通过maps里面的Handle建立fid和Objectids之间的映射关系
        /// </summary>
        /// <param name="layerName"></param>
        /// <param name="fidHandleMap"></param>
        private static void EstablishMapping(string layerName, SortedDictionary<long, List<Handle>> fidHandleMap)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tran = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord btrMs = tran.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead) as BlockTableRecord;
                SortedDictionary<long, List<ObjectId>> finalMap = new SortedDictionary<long, List<ObjectId>>();
                // One enumerator is shared across all FIDs, so the model-space scan only moves
                // forward. Entities passed while looking for one FID are never revisited for later
                // ones, so a range is found only when handles rise in the same order as the sorted
                // FIDs.
                var enumerator = btrMs.GetEnumerator();

                foreach (KeyValuePair<long, List<Handle>> kv in fidHandleMap)
                {
                    List<Handle> lstHandle = kv.Value;
                    Handle hd = lstHandle[0];
                    List<ObjectId> lstIDs = new List<ObjectId>();

                    while (enumerator.MoveNext())
                    {
                        ObjectId entId = (ObjectId)enumerator.Current;
                        var ent = tran.GetObject(entId, OpenMode.ForRead) as Entity;
                        // Only entities on the layer named after the record are considered when
                        // looking for a start handle.
                        if (ent.Layer != layerName)
                        {
                            continue;
                        }
                        //取hd开始到hd[1]的实体对象id
                        if (entId.Handle.Value < hd.Value) continue;
                        if (entId.Handle != hd) break;
                        lstIDs.Add(entId);
                        if (lstHandle.Count > 1)
                        {
                            Handle endHd = lstHandle[1];
                            // Following entities are taken without a layer check, up to and
                            // including the end handle. For example, start 10 and end 14 over
                            // handles 10, 11, 12, 14, 15 gives 10, 11, 12, 14; if 14 were missing,
                            // 15 would end the loop and be consumed.
                            while (enumerator.MoveNext())
                            {
                                entId = (ObjectId)enumerator.Current;
                                if (entId.Handle.Value > endHd.Value) break;
                                lstIDs.Add(entId);
                                if (entId.Handle.Value == endHd.Value) break;
                            }
                        }
                        if (!lstIDs.Any()) break;
                        finalMap.Add(kv.Key, lstIDs);
                        // Each FID gets at most one range, since the inner while ends after the
                        // first match.
                        break;
                    }
                }

                // The map is replaced even when it is empty. The transaction is not committed
                // because only reads were done.
                FidToObjectIdMap = finalMap;
            }
        }


        /// <summary>
        /// 根据app应用程序获取所有实体的Xdata数据(仅过滤实体FID条件)
        /// </summary>
        public static void GetFidFieldData(string strAppName)
        {
            List<OrderedDictionary> datas = new List<OrderedDictionary>();

            foreach (KeyValuePair<long, List<ObjectId>> kv in FidToObjectIdMap)
            {
                long fid = kv.Key;
                List<ObjectId> ids = kv.Value;
                // Each FID gets its own transaction, which is disposed without a commit.
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // Only the first id of each range supplies the attribute values, and the FID
                    // is added as the first column of the row.
                    ObjectId entityId = ids[0];
                    Entity entity = trans.GetObject(entityId, OpenMode.ForRead) as Entity;
                    //获取xdata值
                    GetFIDEntityXData(strAppName, entity, ref datas, fid, true);
                }
            }
            // Rows follow ascending FID order, because the map is sorted and the list keeps
            // insertion order.
            srcFieldsData = datas;
        }
        /// <summary>
        /// 根据app应用程序获取所有实体的Xdata数据
        /// </summary>
        /// <param name="strAppName"></param>
        public static void GetEntitiesXData(string strAppName)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tran = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord btrMs = tran.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead) as BlockTableRecord;
                ConcurrentBag<OrderedDictionary> srcData = new ConcurrentBag<OrderedDictionary>();
                // Entities are gathered first and read after the model-space scan, while the same
                // transaction is still open.
                List<Entity> lstEnts = new List<Entity>();
                foreach (ObjectId id in btrMs)
                {
                    Entity entity = tran.GetObject(id, OpenMode.ForRead) as Entity;
                    lstEnts.Add(entity);

                }
                // Entities are read one at a time on this thread; the rows in srcFieldsData come
                // from a ConcurrentBag, so they are in no fixed order.
                foreach (Entity entity in lstEnts) GetEntityXData(strAppName, entity, ref srcData);
                srcFieldsData = srcData.ToList();
            }
        }
        /// <summary>
        /// 设置实体XData
        /// </summary>
        /// <param name="entityId"></param>
        private static void SetEntityXData(ObjectId entityId)
        {
        }
        /// <summary>
        /// 读取实体XData
        /// </summary>
        /// <param name="strAppName"></param>
        /// <param name="entity"></param>
        /// <param name="srcData"></param>
        /// <param name="iFid"></param>
        /// <param name="bNeedFid"></param>
        private static void GetEntityXData(string strAppName, Entity entity, ref ConcurrentBag<OrderedDictionary> srcData, long iFid = -1, bool bNeedFid = false)
        {
            //读取实体XData数据
            ResultBuffer rbXDatas = entity.GetXDataForApplication(strAppName);
            // An entity with no XData for this application adds no row.
            if (null != rbXDatas)
            {
                OrderedDictionary dataPairs = new OrderedDictionary();
                //实体XData字段名和字段值
                ResultBufferEnumerator rbEnum = rbXDatas.GetEnumerator();
                while (rbEnum.MoveNext())
                {
                    TypedValue tv = (TypedValue)rbEnum.Current;
                    // A 1000-code string that is in the header list is a field name, and the next
                    // item is its value whatever its type. For example "NAME", "Main St", "WIDTH",
                    // 12 gives NAME to Main St and WIDTH to 12.
                    if ((int)DxfCode.ExtendedDataAsciiString == tv.TypeCode)
                    {
                        string field = tv.Value as string;
                        if (m_strFieldsTable.Contains(field))
                        {
                            rbEnum.MoveNext();
                            TypedValue fielvalue = (TypedValue)rbEnum.Current;
                            // Values of any type are stored as their ToString text. A field
                            // repeated within one entity's XData makes OrderedDictionary.Add
                            // throw.
                            string value = fielvalue.Value.ToString();
                            //实体XData字段名和字段值
                            dataPairs.Add(field, value);
                        }
                    }
                }
                if (bNeedFid)
                {
                    // The FID goes in as the first column unless a field named FID was already
                    // read from XData.
                    addExtraFieldToEnt(ref dataPairs, "FID", iFid.ToString(), 0);
                }
                // A row is kept only if at least one field was found.
                if (0 != dataPairs.Count)
                {
                    srcData.Add(dataPairs);
                }
            }
        }


        /// <summary>
        /// 读取实体XData
        /// </summary>
        /// <param name="strAppName"></param>
        /// <param name="entity"></param>
        /// <param name="srcData"></param>
        /// <param name="iFid"></param>
        /// <param name="bNeedFid"></param>
        private static void GetFIDEntityXData(string strAppName, Entity entity, ref List<OrderedDictionary> srcData, long iFid = -1, bool bNeedFid = false)
        {
            //读取实体XData数据
            ResultBuffer rbXDatas = entity.GetXDataForApplication(strAppName);
            // Parses the same way as GetEntityXData, but adds rows to a List, so they keep the
            // order in which entities are passed in.
            if (null != rbXDatas)
            {
                OrderedDictionary dataPairs = new OrderedDictionary();
                //实体XData字段名和字段值
                ResultBufferEnumerator rbEnum = rbXDatas.GetEnumerator();
                while (rbEnum.MoveNext())
                {
                    TypedValue tv = (TypedValue)rbEnum.Current;
                    if ((int)DxfCode.ExtendedDataAsciiString == tv.TypeCode)
                    {
                        string field = tv.Value as string;
                        if (m_strFieldsTable.Contains(field))
                        {
                            rbEnum.MoveNext();
                            TypedValue fielvalue = (TypedValue)rbEnum.Current;
                            string value = fielvalue.Value.ToString();
                            //实体XData字段名和字段值
                            dataPairs.Add(field, value);
                        }
                    }
                }
                if (bNeedFid)
                {
                    addExtraFieldToEnt(ref dataPairs, "FID", iFid.ToString(), 0);
                }
                if (0 != dataPairs.Count)
                {
                    srcData.Add(dataPairs);
                }
            }
        }
        /// <summary>
        /// 增加额外的字段值到指定位置
        /// </summary>
        /// <param name="srcPairs"></param>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        /// <param name="iPosition"></param>
        private static void addExtraFieldToEnt(ref OrderedDictionary srcPairs, string fieldName, string fieldValue, int iPosition)
        {
            // An existing key is left unchanged, so a FID field already read keeps its value and
            // position. Insert at position 0 is valid even on an empty dictionary.
            if (!srcPairs.Contains(fieldName))
            {
                //值插入在iPosition位置
                srcPairs.Insert(iPosition, fieldName, fieldValue);
            }
        }
        /// <summary>
        /// 设置坐标系统
        /// </summary>
        /// <param name="sWKT"></param>
        /// <param name="csName"></param>
        /// <param name="dictName"></param>
        public static void SetCoordianteSystem(string sWKT, string csName, string dictName)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tran = db.TransactionManager.StartTransaction())
            {
                // Opened for write because the entry may be removed and a new one added.
                DBDictionary dbNamed = tran.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
                if (null != dbNamed)
                {

                    // Removing any existing entry first means the name always points to the
                    // freshly written Xrecord.
                    if (dbNamed.Contains(dictName)) dbNamed.Remove(dictName);
                    Xrecord xRcd = new Xrecord();
                    // Both items use DxfCode.XTextString, which is code 300: the name first, then
                    // the WKT. GetCoordianteSystem reads them back in that order.
                    xRcd.Data = new ResultBuffer(new TypedValue((int)DxfCode.XTextString, csName), new TypedValue((int)DxfCode.XTextString, sWKT));
                    dbNamed.SetAt(dictName, xRcd);
                    // The new Xrecord must be registered with the transaction before Commit, or it
                    // would not be kept in the database.
                    tran.AddNewlyCreatedDBObject(xRcd, true);
                    tran.Commit();
                }
            }
        }
        /// <summary>
        /// 获取坐标系统
        /// </summary>
        /// <param name="dictName"></param>
        /// <returns></returns>
        public static List<string> GetCoordianteSystem(string dictName)
        {
            List<string> result = new List<string>();
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tran = db.TransactionManager.StartTransaction())
            {
                DBDictionary dbNamed = tran.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
                if (null != dbNamed)
                {

                    // A missing entry leaves the result empty rather than null.
                    if (dbNamed.Contains(dictName))
                    {
                        ObjectId xrecordID = dbNamed.GetAt(dictName);
                        Xrecord xrcd = xrecordID.GetObject(OpenMode.ForRead) as Xrecord;
                        if (null != xrcd)
                        {
                            TypedValue[] values = xrcd.Data.AsArray();
                            foreach (TypedValue tv in values)
                            {
                                // For a record written by SetCoordianteSystem, this yields the
                                // name and then the WKT.
                                if (300 == tv.TypeCode)
                                {
                                    result.Add(tv.Value.ToString());
                                }
                            }

                        }
                    }

                }
            }
            return result;
        }
        /// <summary>
        /// These static properties hold one set of cached results shared by every caller, and each
        /// read method overwrites its own slot.
        /// </summary>
        public static List<string> strFieldTable { get => m_strFieldsTable; set => m_strFieldsTable = value; }
        public static List<OrderedDictionary> srcFieldsData { get => m_srcFieldsData; set => m_srcFieldsData = value; }
        public static List<string> AppNames { get => m_appNames; set => m_appNames = value; }
        public static SortedDictionary<long, List<ObjectId>> FidToObjectIdMap { get => m_fidToObjectIdMap; set => m_fidToObjectIdMap = value; }
        public static List<string> FidList { get => m_fidList; set => m_fidList = value; }
    }
}
