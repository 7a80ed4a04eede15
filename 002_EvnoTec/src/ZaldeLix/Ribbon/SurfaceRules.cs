/*
 * Ribbon rule that tests whether the selected object is a block reference whose definition holds
 * surfaces or a single 3D solid. It opens the object read-only in a transaction, walks the block
 * definition's entities and aborts the transaction. Any exception gives false.
 */
namespace EvnoTec.ZaldeLix.Ribbon
{
    using EvnoTec.ZaldeLix.ApplicationServices;
    using EvnoTec.ZaldeLix.DatabaseServices;
    using EvnoTec.ZaldeLix.Windows;
    using EvnoTec.ZaldeLix.Ribbon;
    using Application = EvnoTec.ZaldeLix.ApplicationServices.Core.Application;
    using DatabaseServices = EvnoTec.ZaldeLix.DatabaseServices;

    public class SurfaceRules
    {
        public SurfaceRules()
        {
        }

        public bool BlockWithSolidOrSurfaceSelected(object dataItem)
        {
            try
            {
                // A dataItem that is not an IDataItem throws InvalidCastException, which the catch
                // below turns into false.
                ObjectId id = ((Windows.Data.IDataItem)dataItem).ObjectId;
                if (id.IsNull) { return false; }

                Document doc = Application.DocumentManager.MdiActiveDocument;
                if (null == doc) { return false; }

                Database db = doc.Database;
                if (null == db) { return false; }

                DatabaseServices.TransactionManager tm = db.TransactionManager;
                using (DatabaseServices.Transaction tr = tm.StartTransaction())
                {
                    if (null == tr) { return false; }

                    bool res = false;

                    // Non-block objects give a null reference here and leave the result false.
                    using (BlockReference block = tm.GetObject(id, OpenMode.ForRead) as BlockReference)
                    {
                        if (null != block)
                        {
                            using (DatabaseServices.BlockTableRecord record = tm.GetObject(block.BlockTableRecord, OpenMode.ForRead) as DatabaseServices.BlockTableRecord)
                            {
                                DatabaseServices.BlockTableRecordEnumerator itor = record.GetEnumerator();
                                int nIntCount = 0;
                                // Result rules: a Surface sets true; the first Solid3d sets true;
                                // a second Solid3d or any nested BlockReference sets false and
                                // stops. Other entities change nothing. So one solid plus two
                                // lines gives true, and two solids give false.
                                while (itor.MoveNext())
                                {
                                    using (DBObject entity = tm.GetObject(itor.Current, OpenMode.ForRead))
                                    {
                                        if (entity is Solid3d)
                                        {
                                            if (nIntCount >= 1)
                                            {
                                                res = false; break;
                                            }
                                            else
                                            {
                                                res = true;
                                                nIntCount++;
                                            }
                                        }
                                        else if (entity is Surface)
                                        {
                                            res = true;
                                        }
                                        else if (entity is BlockReference)
                                        {
                                            res = false; break;
                                        }
                                    }
                                }
                            }
                        }
                        // Nothing was modified, so the transaction is aborted rather than
                        // committed.
                        tr.Abort();
                    }

                    return res;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// A get-only static auto-property; it can only be assigned in a static initializer or
        /// constructor.
        /// </summary>
        public static SurfaceRules Instance { get; }
    }
}
