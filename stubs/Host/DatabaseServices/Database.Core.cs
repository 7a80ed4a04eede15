// Stand-in for the CAD host's drawing database (EvnoTec.ZaldeLix.DatabaseServices): the Database class with
// its tables, header variables, and the JSON drawing file it reads and saves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.Runtime;
using Newtonsoft.Json;

namespace EvnoTec.ZaldeLix.DatabaseServices
{
    public class Database : IDisposable
    {
        internal readonly Dictionary<long, DBObject> Objects = new Dictionary<long, DBObject>();
        internal long NextHandle = 1;
        private readonly Dictionary<string, long> m_header = new Dictionary<string, long>();
        private Dictionary<string, object> m_variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public Database() : this(true, true) { }

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            if (buildDefaultDrawing) BuildDefaultDrawing();
        }

        public TransactionManager TransactionManager { get; }
        public string Filename { get; private set; } = "";
        public string OriginalFileName { get; private set; } = "";
        public bool IsDisposed { get; private set; }
        public event EventHandler<ObjectEventArgs> ObjectAppended;
        public event EventHandler<ObjectEventArgs> ObjectErased;
        public event EventHandler BeginSave;
        public event EventHandler SaveComplete;

        private ObjectId Header(string name) => new ObjectId(this, m_header.TryGetValue(name, out long handle) ? handle : 0);
        private void SetHeader(string name, ObjectId id) => m_header[name] = id.HandleValue;

        public ObjectId BlockTableId => Header("BlockTable");
        public ObjectId LayerTableId => Header("LayerTable");
        public ObjectId TextStyleTableId => Header("TextStyleTable");
        public ObjectId LinetypeTableId => Header("LinetypeTable");
        public ObjectId RegAppTableId => Header("RegAppTable");
        public ObjectId DimStyleTableId => Header("DimStyleTable");
        public ObjectId ViewTableId => Header("ViewTable");
        public ObjectId ViewportTableId => Header("ViewportTable");
        public ObjectId UcsTableId => Header("UcsTable");
        public ObjectId NamedObjectsDictionaryId => Header("NamedObjects");
        public ObjectId LayoutDictionaryId => NamedEntry("ACAD_LAYOUT");
        public ObjectId PlotSettingsDictionaryId => NamedEntry("ACAD_PLOTSETTINGS");
        public ObjectId GroupDictionaryId => NamedEntry("ACAD_GROUP");
        public ObjectId PlotStyleNameDictionaryId => NamedEntry("ACAD_PLOTSTYLENAME");
        public ObjectId TableStyleDictionaryId => NamedEntry("ACAD_TABLESTYLE");
        public ObjectId MLeaderStyleDictionaryId => NamedEntry("ACAD_MLEADERSTYLE");
        public ObjectId Tablestyle { get => Header("Tablestyle"); set => SetHeader("Tablestyle", value); }
        public ObjectId LayerZero => ((SymbolTable)Find(LayerTableId.HandleValue))["0"];
        public ObjectId ContinuousLinetype => ((SymbolTable)Find(LinetypeTableId.HandleValue))["Continuous"];
        public ObjectId ByLayerLinetype => ((SymbolTable)Find(LinetypeTableId.HandleValue))["ByLayer"];
        public ObjectId ByBlockLinetype => ((SymbolTable)Find(LinetypeTableId.HandleValue))["ByBlock"];
        public ObjectId Clayer { get => Header("Clayer"); set => SetHeader("Clayer", value); }
        public ObjectId Textstyle { get => Header("Textstyle"); set => SetHeader("Textstyle", value); }
        public ObjectId Celtype { get => Header("Celtype"); set => SetHeader("Celtype", value); }
        public ObjectId CurrentSpaceId => TileMode ? BlockTableRecordId(BlockTableRecord.ModelSpace) : BlockTableRecordId(BlockTableRecord.PaperSpace);
        public ObjectId CurrentViewportTableRecordId => ((SymbolTable)Find(ViewportTableId.HandleValue))["*Active"];
        public ObjectId PaperSpaceVportId => Header("PaperSpaceVport");

        private ObjectId NamedEntry(string name)
        {
            var named = Find(NamedObjectsDictionaryId.HandleValue) as DBDictionary;
            return named != null && named.Contains(name) ? named.GetAt(name) : ObjectId.Null;
        }

        internal T Variable<T>(string name, T defaultValue) =>
            m_variables.TryGetValue(name, out object value) && value != null ? (T)Convert.ChangeType(value, typeof(T)) : defaultValue;

        internal void SetVariable(string name, object value) => m_variables[name] = value;

        /// <summary>True for colour-dependent plot styles, false for named ones.</summary>
        public bool PlotStyleMode { get => Variable("PSTYLEMODE", 1) != 0; set => SetVariable("PSTYLEMODE", value ? 1 : 0); }
        /// <summary>True while the model tab is current; turning it off makes the first paper layout current.</summary>
        public bool TileMode
        {
            get => Variable("TILEMODE", 1) != 0;
            set
            {
                if (value == TileMode) return;
                var layouts = (DBDictionary)Find(LayoutDictionaryId.HandleValue);
                CurrentLayoutName = value ? "Model" : layouts.Select(e => (Layout)Find(e.Value.HandleValue)).Where(l => !l.ModelType).OrderBy(l => l.TabOrder).First().LayoutName;
            }
        }
        public UnitsValue Insunits { get => (UnitsValue)Variable("INSUNITS", 4); set => SetVariable("INSUNITS", (int)value); }
        public double Longitude { get => Variable("LONGITUDE", 0.0); set => SetVariable("LONGITUDE", value); }
        public double Latitude { get => Variable("LATITUDE", 0.0); set => SetVariable("LATITUDE", value); }
        public double NorthDirection { get => Variable("NORTHDIRECTION", 0.0); set => SetVariable("NORTHDIRECTION", value); }
        public double Ltscale { get => Variable("LTSCALE", 1.0); set => SetVariable("LTSCALE", value); }
        public double Textsize { get => Variable("TEXTSIZE", 2.5); set => SetVariable("TEXTSIZE", value); }
        public int Pdmode { get => Variable("PDMODE", 0); set => SetVariable("PDMODE", value); }
        public double Pdsize { get => Variable("PDSIZE", 0.0); set => SetVariable("PDSIZE", value); }
        public bool LineWeightDisplay { get => Variable("LWDISPLAY", 0) != 0; set => SetVariable("LWDISPLAY", value ? 1 : 0); }
        public int Measurement { get => Variable("MEASUREMENT", 1); set => SetVariable("MEASUREMENT", value); }
        public Vector3d Ucsxdir => Vector3d.XAxis;
        public Vector3d Ucsydir => Vector3d.YAxis;
        public Point3d Ucsorg => Point3d.Origin;
        public Point2d Limmin { get => new Point2d(Variable("LIMMINX", 0.0), Variable("LIMMINY", 0.0)); set { SetVariable("LIMMINX", value.X); SetVariable("LIMMINY", value.Y); } }
        public Point2d Limmax { get => new Point2d(Variable("LIMMAXX", 420.0), Variable("LIMMAXY", 297.0)); set { SetVariable("LIMMAXX", value.X); SetVariable("LIMMAXY", value.Y); } }

        public AnnotationScale Cannoscale
        {
            get => new AnnotationScale { Name = Variable("CANNOSCALE", "1:1"), PaperUnits = Variable("CANNOSCALEPAPER", 1.0), DrawingUnits = Variable("CANNOSCALEDRAWING", 1.0) };
            set
            {
                SetVariable("CANNOSCALE", value.Name);
                SetVariable("CANNOSCALEPAPER", value.PaperUnits);
                SetVariable("CANNOSCALEDRAWING", value.DrawingUnits);
            }
        }

        /// <summary>The extents kept by UpdateExt: of model space when TILEMODE is 1, else of paper space.</summary>
        public Point3d Extmin
        {
            get => new Point3d(Variable("EXTMINX", 1e20), Variable("EXTMINY", 1e20), Variable("EXTMINZ", 1e20));
            set { SetVariable("EXTMINX", value.X); SetVariable("EXTMINY", value.Y); SetVariable("EXTMINZ", value.Z); }
        }

        public Point3d Extmax
        {
            get => new Point3d(Variable("EXTMAXX", -1e20), Variable("EXTMAXY", -1e20), Variable("EXTMAXZ", -1e20));
            set { SetVariable("EXTMAXX", value.X); SetVariable("EXTMAXY", value.Y); SetVariable("EXTMAXZ", value.Z); }
        }

        public Point3d Pextmin => Extents(BlockTableRecord.PaperSpace)?.MinPoint ?? Extmin;
        public Point3d Pextmax => Extents(BlockTableRecord.PaperSpace)?.MaxPoint ?? Extmax;

        public void UpdateExt(bool doBestFit)
        {
            Extents3d? extents = Extents(TileMode ? BlockTableRecord.ModelSpace : BlockTableRecord.PaperSpace);
            if (extents == null) return;
            Extmin = extents.Value.MinPoint;
            Extmax = extents.Value.MaxPoint;
        }

        private Extents3d? Extents(string space)
        {
            var record = Find(BlockTableRecordId(space).HandleValue) as BlockTableRecord;
            return record?.ComputeExtents(Matrix3d.Identity);
        }

        internal ObjectId BlockTableRecordId(string name) => ((SymbolTable)Find(BlockTableId.HandleValue))[name];

        internal DBObject Find(long handle) => handle != 0 && Objects.TryGetValue(handle, out DBObject obj) ? obj : null;

        internal DBObject Open(ObjectId id, OpenMode mode, bool openErased)
        {
            if (id.Database != this) return id.Database.Open(id, mode, openErased);
            DBObject obj = Find(id.HandleValue) ?? throw new Runtime.Exception(ErrorStatus.InvalidObjectId);
            if (obj.Erased && !openErased) throw new Runtime.Exception(ErrorStatus.WasErased);
            obj.Mode = mode;
            return obj;
        }

        /// <summary>Gives the object a handle in this database and sets its owner.</summary>
        internal ObjectId AddObject(DBObject obj, ObjectId owner)
        {
            if (obj.OwnerDatabase == this) return obj.ObjectId;
            if (obj.OwnerDatabase != null) throw new Runtime.Exception(ErrorStatus.AlreadyInDb);
            obj.OwnerDatabase = this;
            obj.HandleValue = NextHandle++;
            if (!owner.IsNull) obj.OwnerHandle = owner.HandleValue;
            Objects[obj.HandleValue] = obj;
            obj.OnAdded();
            ObjectAppended?.Invoke(this, new ObjectEventArgs(obj));
            return obj.ObjectId;
        }

        internal void RemoveObject(DBObject obj)
        {
            if (obj.OwnerDatabase != this) return;
            Objects.Remove(obj.HandleValue);
            foreach (DBObject container in Objects.Values)
                container.ForgetChild(obj.HandleValue);
            obj.OwnerDatabase = null;
        }

        internal void RaiseErased(DBObject obj) => ObjectErased?.Invoke(this, new ObjectEventArgs(obj));

        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            if (Objects.ContainsKey(objHandle.Value)) return new ObjectId(this, objHandle.Value);
            throw new Runtime.Exception(ErrorStatus.UnknownHandle);
        }

        public bool TryGetObjectId(Handle handle, out ObjectId id)
        {
            id = Objects.ContainsKey(handle.Value) ? new ObjectId(this, handle.Value) : ObjectId.Null;
            return !id.IsNull;
        }

        private void BuildDefaultDrawing()
        {
            SetHeader("NamedObjects", AddObject(new DBDictionary(), ObjectId.Null));
            SetHeader("BlockTable", AddObject(new BlockTable(), ObjectId.Null));
            SetHeader("LayerTable", AddObject(new LayerTable(), ObjectId.Null));
            SetHeader("TextStyleTable", AddObject(new TextStyleTable(), ObjectId.Null));
            SetHeader("LinetypeTable", AddObject(new LinetypeTable(), ObjectId.Null));
            SetHeader("RegAppTable", AddObject(new RegAppTable(), ObjectId.Null));
            SetHeader("DimStyleTable", AddObject(new DimStyleTable(), ObjectId.Null));
            SetHeader("ViewTable", AddObject(new ViewTable(), ObjectId.Null));
            SetHeader("ViewportTable", AddObject(new ViewportTable(), ObjectId.Null));
            SetHeader("UcsTable", AddObject(new UcsTable(), ObjectId.Null));

            var named = (DBDictionary)Find(NamedObjectsDictionaryId.HandleValue);
            foreach (string name in new[] { "ACAD_LAYOUT", "ACAD_PLOTSETTINGS", "ACAD_GROUP", "ACAD_PLOTSTYLENAME", "ACAD_TABLESTYLE", "ACAD_MLEADERSTYLE" })
                named.SetAt(name, new DBDictionary());

            var linetypes = (SymbolTable)Find(LinetypeTableId.HandleValue);
            foreach (string name in new[] { "ByBlock", "ByLayer", "Continuous" })
                linetypes.Add(new LinetypeTableRecord { Name = name });
            var layers = (SymbolTable)Find(LayerTableId.HandleValue);
            Clayer = layers.Add(new LayerTableRecord { Name = "0" });
            var styles = (SymbolTable)Find(TextStyleTableId.HandleValue);
            Textstyle = styles.Add(new TextStyleTableRecord { Name = "Standard", FileName = "txt.shx" });
            ((SymbolTable)Find(RegAppTableId.HandleValue)).Add(new RegAppTableRecord { Name = "ACAD" });
            ((SymbolTable)Find(DimStyleTableId.HandleValue)).Add(new DimStyleTableRecord { Name = "Standard" });
            ((SymbolTable)Find(ViewportTableId.HandleValue)).Add(new ViewportTableRecord { Name = "*Active" });
            var tableStyles = (DBDictionary)Find(TableStyleDictionaryId.HandleValue);
            Tablestyle = tableStyles.SetAt("Standard", new TableStyle { Name = "Standard" });

            var blocks = (SymbolTable)Find(BlockTableId.HandleValue);
            ObjectId model = blocks.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            ObjectId paper = blocks.Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace });
            var layouts = (DBDictionary)Find(LayoutDictionaryId.HandleValue);
            var modelLayout = new Layout { LayoutName = "Model", TabOrder = 0 };
            modelLayout.SetModelType(true);
            modelLayout.BlockTableRecordId = model;
            layouts.SetAt("Model", modelLayout);
            ((BlockTableRecord)Find(model.HandleValue)).LayoutId = modelLayout.ObjectId;
            var paperLayout = new Layout { LayoutName = "Layout1", TabOrder = 1 };
            paperLayout.BlockTableRecordId = paper;
            layouts.SetAt("Layout1", paperLayout);
            ((BlockTableRecord)Find(paper.HandleValue)).LayoutId = paperLayout.ObjectId;
            var paperViewport = new Viewport { Number = 1 };
            ((BlockTableRecord)Find(paper.HandleValue)).AppendEntity(paperViewport);
            SetHeader("PaperSpaceVport", paperViewport.ObjectId);
            SetVariable("CTAB", "Model");
        }

        internal string CurrentLayoutName
        {
            get => Variable("CTAB", "Model");
            set
            {
                SetVariable("CTAB", value);
                SetVariable("TILEMODE", string.Equals(value, "Model", StringComparison.OrdinalIgnoreCase) ? 1 : 0);
            }
        }

        public void SaveAs(string fileName, DwgVersion version) => SaveAs(fileName, false, version, null);
        public void SaveAs(string fileName, bool bBakAndRename, DwgVersion version, SecurityParameters security) => Save(fileName);
        public void SaveAs(string fileName, DwgVersion version, bool bBakAndRename) => Save(fileName);
        public void DxfOut(string fileName, int precision, DwgVersion dwgVersion) => Save(fileName);
        public void DxfOut(string fileName, int precision, DwgVersion dwgVersion, bool saveThumbnailImage) => Save(fileName);

        private void Save(string fileName)
        {
            BeginSave?.Invoke(this, EventArgs.Empty);
            var content = new DrawingFile.Content
            {
                NextHandle = NextHandle,
                Header = new Dictionary<string, long>(m_header),
                Variables = new Dictionary<string, object>(m_variables),
                Objects = Objects.Values.OrderBy(o => o.HandleValue).ToList(),
            };
            string directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
            File.WriteAllText(fileName, JsonConvert.SerializeObject(content, DrawingFile.Settings));
            Filename = Path.GetFullPath(fileName);
            SaveComplete?.Invoke(this, EventArgs.Empty);
        }

        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password) => Read(fileName);
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password) => Read(fileName);
        public void DxfIn(string fileName, string logFilename) => Read(fileName);

        /// <summary>Replaces the content of this database with the drawing file's.</summary>
        private void Read(string fileName)
        {
            if (!File.Exists(fileName)) throw new Runtime.Exception(ErrorStatus.FileNotFound, fileName);
            DrawingFile.Content content;
            ObjectIdConverter.Reading = this;
            try
            {
                content = JsonConvert.DeserializeObject<DrawingFile.Content>(File.ReadAllText(fileName), DrawingFile.Settings);
            }
            catch (JsonException e)
            {
                throw new Runtime.Exception(ErrorStatus.BadDwgFile, fileName + ": " + e.Message);
            }
            finally
            {
                ObjectIdConverter.Reading = null;
            }
            Objects.Clear();
            foreach (DBObject obj in content.Objects)
            {
                obj.OwnerDatabase = this;
                Objects[obj.HandleValue] = obj;
            }
            NextHandle = content.NextHandle;
            m_header.Clear();
            foreach (var entry in content.Header) m_header[entry.Key] = entry.Value;
            m_variables = new Dictionary<string, object>(content.Variables, StringComparer.OrdinalIgnoreCase);
            Filename = Path.GetFullPath(fileName);
            OriginalFileName = Filename;
        }

        public void CloseInput(bool closeFile) { }

        /// <summary>A new database holding the model space of this one (the other tables copied).</summary>
        public Database Wblock()
        {
            string temp = Path.GetTempFileName();
            try
            {
                Save(temp);
                var copy = new Database(false, true);
                copy.Read(temp);
                copy.Filename = "";
                return copy;
            }
            finally
            {
                File.Delete(temp);
                Filename = OriginalFileName;
            }
        }

        /// <summary>A new database whose model space holds copies of the given entities, moved by -basePoint.</summary>
        public Database Wblock(ObjectIdCollection outObjIds, Point3d basePoint)
        {
            var target = new Database(true, true);
            var space = (BlockTableRecord)target.Find(target.BlockTableRecordId(BlockTableRecord.ModelSpace).HandleValue);
            foreach (ObjectId id in outObjIds)
            {
                if (!(Find(id.HandleValue) is Entity entity)) continue;
                var copy = (Entity)entity.Clone();
                space.AppendEntity(copy);
                copy.ImportFrom(this);
                copy.TransformBy(Matrix3d.Displacement(Point3d.Origin - basePoint));
            }
            return target;
        }

        /// <summary>Copies the entities into the owner block of this database, mapping their ids.</summary>
        public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation)
            => Clone(identifiers, id, mapping);

        public void DeepCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, bool deferXlation)
            => Clone(identifiers, id, mapping);

        private void Clone(ObjectIdCollection identifiers, ObjectId ownerId, IdMapping mapping)
        {
            var owner = (DBObject)Open(ownerId, OpenMode.ForWrite, false);
            foreach (ObjectId id in identifiers)
            {
                DBObject source = id.Target;
                var copy = (DBObject)source.Clone();
                if (owner is BlockTableRecord record && copy is Entity entity)
                {
                    record.AppendEntity(entity);
                    entity.ImportFrom(id.Database);
                }
                else if (owner is DBDictionary dictionary && source.OwnerId.Target is DBDictionary sourceDictionary)
                    dictionary.SetAt(sourceDictionary.NameOf(source.HandleValue), copy);
                else
                    AddObject(copy, ownerId);
                mapping?.Add(new IdPair(id, copy.ObjectId, true));
            }
        }

        /// <summary>Inserts the model space of the source database as a block definition named blockName.</summary>
        public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
        {
            var blocks = (BlockTable)Find(BlockTableId.HandleValue);
            var record = new BlockTableRecord { Name = blockName };
            ObjectId id = blocks.Has(blockName) ? blocks[blockName] : blocks.Add(record);
            record = (BlockTableRecord)Find(id.HandleValue);
            var sourceSpace = (BlockTableRecord)dataBase.Find(dataBase.BlockTableRecordId(BlockTableRecord.ModelSpace).HandleValue);
            foreach (ObjectId entityId in sourceSpace)
            {
                var copy = (Entity)((Entity)entityId.Target).Clone();
                record.AppendEntity(copy);
                copy.ImportFrom(dataBase);
            }
            return id;
        }

        public void Dispose() => IsDisposed = true;
    }

    public class SecurityParameters { }

    public enum DuplicateRecordCloning
    {
        NotApplicable = 0,
        Ignore = 1,
        Replace = 2,
        XrefMangleName = 3,
        MangleName = 4,
    }

    public struct IdPair
    {
        public IdPair(ObjectId key, ObjectId value, bool isCloned)
        {
            Key = key;
            Value = value;
            IsCloned = isCloned;
        }
        public ObjectId Key { get; }
        public ObjectId Value { get; }
        public bool IsCloned { get; }
    }

    public class IdMapping : List<IdPair>, IDisposable
    {
        public IdPair this[ObjectId key] => this.First(p => p.Key == key);
        public bool Contains(ObjectId key) => this.Any(p => p.Key == key);
        public void Dispose() { }
    }

    public class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(DBObject dbObject) { DBObject = dbObject; }
        public DBObject DBObject { get; }
    }

    public class AnnotationScale
    {
        public string Name { get; set; }
        public double PaperUnits { get; set; } = 1;
        public double DrawingUnits { get; set; } = 1;
        public double Scale => DrawingUnits == 0 ? 1 : PaperUnits / DrawingUnits;
    }

    public enum UnitsValue
    {
        Undefined = 0, Inches = 1, Feet = 2, Miles = 3, Millimeters = 4, Centimeters = 5, Meters = 6, Kilometers = 7,
        Microinches = 8, Mils = 9, Yards = 10, Angstroms = 11, Nanometers = 12, Microns = 13, Decimeters = 14,
        Dekameters = 15, Hectometers = 16, Gigameters = 17, Astronomical = 18, LightYears = 19, Parsecs = 20,
        USSurveyFeet = 21, USSurveyInch = 22, USSurveyYard = 23, USSurveyMile = 24,
    }
}
