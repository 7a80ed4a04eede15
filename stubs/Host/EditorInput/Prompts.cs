// Stand-in for the CAD host's prompt types (EvnoTec.ZaldeLix.EditorInput): options, results, selection sets,
// selection filters and jigs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Geometry;

namespace EvnoTec.ZaldeLix.EditorInput
{
    public enum PromptStatus
    {
        None = 5000,
        Modeless = 5027,
        Other = 5028,
        OK = 5100,
        Keyword = -5005,
        Cancel = -5002,
        Error = -5001,
    }

    [Flags]
    public enum UserInputControls
    {
        GovernedByUCSDetect = 1,
        Accept3dCoordinates = 128,
        AcceptMouseUpAsPoint = 256,
        AnyBlankTerminatesInput = 512,
        InitialBlankTerminatesInput = 1024,
        AcceptOtherInputString = 2048,
        NoZeroResponseAccepted = 64,
        NoNegativeResponseAccepted = 32,
        NullResponseAccepted = 2,
        NonZero = 4,
        NonNegative = 8,
        GovernedByOrthoMode = 16384,
        NoDwgLimitsChecking = 16,
        DoNotEchoCancelForCtrlC = 4,
        UseBasePointElevation = 8192,
        NoZDirectionOrtho = 32768,
    }

    public class Keyword
    {
        public Keyword(string globalName, string localName, string displayName)
        {
            GlobalName = globalName;
            LocalName = localName;
            DisplayName = displayName;
        }
        public string GlobalName { get; }
        public string LocalName { get; }
        public string DisplayName { get; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
    }

    public class KeywordCollection : IEnumerable<Keyword>
    {
        private readonly List<Keyword> m_keywords = new List<Keyword>();
        public string Default { get; set; }
        public int Count => m_keywords.Count;
        public Keyword this[int index] => m_keywords[index];
        public void Add(string globalName) => Add(globalName, globalName, globalName);
        public void Add(string globalName, string localName) => Add(globalName, localName, localName);
        public void Add(string globalName, string localName, string displayName) => m_keywords.Add(new Keyword(globalName, localName, displayName));
        public void Add(string globalName, string localName, string displayName, bool visible, bool enabled) =>
            m_keywords.Add(new Keyword(globalName, localName, displayName) { Visible = visible, Enabled = enabled });
        public void Clear() => m_keywords.Clear();

        /// <summary>The global name of the keyword the answer names (by its start, case-insensitive), or null.</summary>
        internal string Match(string answer)
        {
            if (string.IsNullOrEmpty(answer)) return null;
            Keyword keyword = m_keywords.FirstOrDefault(k => k.Enabled && (string.Equals(k.GlobalName, answer, StringComparison.OrdinalIgnoreCase) || string.Equals(k.LocalName, answer, StringComparison.OrdinalIgnoreCase)))
                ?? m_keywords.FirstOrDefault(k => k.Enabled && k.LocalName.StartsWith(answer, StringComparison.OrdinalIgnoreCase));
            return keyword?.GlobalName;
        }

        public string GetDisplayString(bool showNoDefault) => m_keywords.Count == 0 ? "" : " [" + string.Join("/", m_keywords.Where(k => k.Visible).Select(k => k.DisplayName)) + "]";
        public IEnumerator<Keyword> GetEnumerator() => m_keywords.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message) { Message = message ?? ""; }
        public string Message { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        public bool AppendKeywordsToMessage { get; set; } = true;
        public bool IsReadOnly => false;
        public void SetMessageAndKeywords(string messageAndKeywords, string globalKeywords)
        {
            Message = messageAndKeywords;
            foreach (string keyword in (globalKeywords ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) Keywords.Add(keyword);
        }
        internal string FullMessage => "\n" + Message.TrimStart('\n') + (AppendKeywordsToMessage ? Keywords.GetDisplayString(true) : "") + ": ";
    }

    public class PromptEditorOptions : PromptOptions
    {
        public PromptEditorOptions(string message) : base(message) { }
    }

    public class PromptCornerOptions : PromptPointOptions
    {
        public PromptCornerOptions(string message, Point3d basePoint) : base(message) { BasePoint = basePoint; UseBasePoint = true; }
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }
        public PromptPointOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords) { SetMessageAndKeywords(messageAndKeywords, globalKeywords); }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
        public bool UseDashedLine { get; set; }
        public bool AllowNone { get; set; }
        public bool AllowArbitraryInput { get; set; }
        public bool LimitsChecked { get; set; }
    }

    public class PromptEntityOptions : PromptOptions
    {
        private readonly List<Type> m_allowed = new List<Type>();
        public PromptEntityOptions(string message) : base(message) { }
        public PromptEntityOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords) { SetMessageAndKeywords(messageAndKeywords, globalKeywords); }
        public bool AllowNone { get; set; }
        public bool AllowObjectOnLockedLayer { get; set; }
        public string RejectMessage { get; private set; } = "";
        public void SetRejectMessage(string message) => RejectMessage = message;
        /// <summary>
        /// The exactMatch argument is ignored in this stub, so instances of subclasses of the type
        /// are always accepted; in the host, an exact match admits only the named class itself.
        /// </summary>
        public void AddAllowedClass(Type type, bool exactMatch) => m_allowed.Add(type);
        public void RemoveAllowedClass(Type type) => m_allowed.Remove(type);
        internal bool Allows(DBObject obj) => m_allowed.Count == 0 || m_allowed.Any(t => t.IsInstanceOfType(obj));
    }

    public class PromptNestedEntityOptions : PromptEntityOptions
    {
        public PromptNestedEntityOptions(string message) : base(message) { }
    }

    public class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message) : base(message) { }
        public bool AllowSpaces { get; set; }
        public string DefaultValue { get; set; } = "";
        public bool UseDefaultValue { get; set; }
    }

    public class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message) : base(message) { }
        public PromptKeywordOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords) { SetMessageAndKeywords(messageAndKeywords, globalKeywords); AppendKeywordsToMessage = false; }
        public bool AllowNone { get; set; }
        public bool AllowArbitraryInput { get; set; }
    }

    public class PromptNumericalOptions : PromptOptions
    {
        public PromptNumericalOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
        public bool AllowZero { get; set; } = true;
        public bool AllowNegative { get; set; } = true;
        public bool UseDefaultValue { get; set; }
    }

    public class PromptIntegerOptions : PromptNumericalOptions
    {
        public PromptIntegerOptions(string message) : base(message) { }
        public int DefaultValue { get; set; }
        public int LowerLimit { get; set; } = int.MinValue;
        public int UpperLimit { get; set; } = int.MaxValue;
    }

    public class PromptDoubleOptions : PromptNumericalOptions
    {
        public PromptDoubleOptions(string message) : base(message) { }
        public double DefaultValue { get; set; }
    }

    public class PromptDistanceOptions : PromptDoubleOptions
    {
        public PromptDistanceOptions(string message) : base(message) { }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    public class PromptSelectionOptions
    {
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        public string MessageForAdding { get; set; } = "Select objects";
        public string MessageForRemoval { get; set; } = "Remove objects";
        public bool SingleOnly { get; set; }
        public bool SinglePickInSpace { get; set; }
        public bool AllowDuplicates { get; set; }
        public bool RejectObjectsOnLockedLayers { get; set; }
        public bool RejectObjectsFromNonCurrentSpace { get; set; }
        public bool RejectPaperspaceViewport { get; set; }
        public bool AllowSubSelections { get; set; }
        public bool ForceSubSelections { get; set; }
        public bool SelectEverythingInAperture { get; set; }
        public event SelectionTextInputEventHandler KeywordInput;
        public void SetKeywords(string keywords, string globalKeywords)
        {
            // The keywords argument is ignored in this stub, so every keyword gets its global name
            // as its local and display name; in the host, that argument supplies the local names
            // shown to the user.
            foreach (string keyword in (globalKeywords ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) Keywords.Add(keyword);
        }
        internal void RaiseKeywordInput(string keyword) => KeywordInput?.Invoke(this, new SelectionTextInputEventArgs(keyword));
    }

    public delegate void SelectionTextInputEventHandler(object sender, SelectionTextInputEventArgs e);

    public class SelectionTextInputEventArgs : EventArgs
    {
        public SelectionTextInputEventArgs(string input) { Input = input; }
        public string Input { get; }
        /// <summary>
        /// This body is empty in this stub, so the ids handed in are dropped; in the host, they are
        /// added to the selection being built.
        /// </summary>
        public void AddObjects(ObjectId[] ids) { }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult) { Status = status; StringResult = stringResult; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
        public override string ToString() => "(" + Status + "," + StringResult + ")";
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, string stringResult, Point3d value) : base(status, stringResult) { Value = value; }
        public Point3d Value { get; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, string stringResult, ObjectId id, Point3d picked) : base(status, stringResult) { ObjectId = id; PickedPoint = picked; }
        public ObjectId ObjectId { get; }
        public Point3d PickedPoint { get; }
    }

    public class PromptNestedEntityResult : PromptEntityResult
    {
        internal PromptNestedEntityResult(PromptStatus status, string stringResult, ObjectId id, Point3d picked) : base(status, stringResult, id, picked) { }
        /// <summary>
        /// This stub always gives the identity transform and no containers, so a nested pick
        /// behaves as if it were made at the top level; the host gives the block-to-world transform
        /// and the references that contain the entity.
        /// </summary>
        public Matrix3d Transform => Matrix3d.Identity;
        public ObjectId[] GetContainers() => new ObjectId[0];
    }

    public class PromptIntegerResult : PromptResult
    {
        internal PromptIntegerResult(PromptStatus status, string stringResult, int value) : base(status, stringResult) { Value = value; }
        public int Value { get; }
    }

    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, string stringResult, double value) : base(status, stringResult) { Value = value; }
        public double Value { get; }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public enum SelectionMethod
    {
        NonGraphical = 0,
        PickPoint = 1,
        Window = 2,
        Crossing = 3,
        Fence = 4,
        SubEntity = 5,
    }

    public class SelectedObject
    {
        public SelectedObject(ObjectId id, SelectionMethod method, IntPtr gsMarker) { ObjectId = id; SelectionMethod = method; }
        public ObjectId ObjectId { get; }
        public SelectionMethod SelectionMethod { get; }
        /// <summary>
        /// The gsMarker passed to the constructor is not kept; this stub always reports zero here,
        /// whereas the host reports the marker of the picked subentity.
        /// </summary>
        public IntPtr GraphicsSystemMarker => IntPtr.Zero;
    }

    public class SelectionSet : IEnumerable<SelectedObject>
    {
        private readonly List<SelectedObject> m_objects;

        internal SelectionSet(IEnumerable<ObjectId> ids, SelectionMethod method)
        {
            m_objects = ids.Distinct().Select(id => new SelectedObject(id, method, IntPtr.Zero)).ToList();
        }

        public int Count => m_objects.Count;
        public SelectedObject this[int index] => m_objects[index];
        public ObjectId[] GetObjectIds() => m_objects.Select(o => o.ObjectId).ToArray();
        public static SelectionSet FromObjectIds(ObjectId[] ids) => new SelectionSet(ids, SelectionMethod.NonGraphical);
        public IEnumerator<SelectedObject> GetEnumerator() => m_objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Filters selected entities by DXF group codes: type (0), layer (8), block name (2), colour (62),
    /// visibility (60), attributes following (66), application data (1001), with the -4 operators &lt;and, &lt;or, &lt;not, &lt;xor and their ends.</summary>
    public class SelectionFilter
    {
        private readonly TypedValue[] m_values;

        public SelectionFilter(TypedValue[] value) { m_values = value ?? new TypedValue[0]; }

        public TypedValue[] GetFilter() => m_values;

        internal bool Matches(Entity entity)
        {
            int index = 0;
            return MatchAll(entity, ref index, null);
        }

        private bool MatchAll(Entity entity, ref int index, string closing)
        {
            bool result = true;
            while (index < m_values.Length)
            {
                TypedValue value = m_values[index];
                if (value.TypeCode == (short)DxfCode.Operator && ((string)value.Value).EndsWith(">", StringComparison.Ordinal)) { index++; return result; }
                result &= MatchOne(entity, ref index);
            }
            return result;
        }

        private bool MatchOne(Entity entity, ref int index)
        {
            TypedValue value = m_values[index++];
            if (value.TypeCode != (short)DxfCode.Operator) return MatchCode(entity, value);
            string op = ((string)value.Value).Trim().ToLowerInvariant();
            var results = new List<bool>();
            while (index < m_values.Length && !(m_values[index].TypeCode == (short)DxfCode.Operator && ((string)m_values[index].Value).Trim().EndsWith(">", StringComparison.Ordinal)))
                results.Add(MatchOne(entity, ref index));
            index++;
            switch (op)
            {
                case "<or": return results.Any(r => r);
                case "<not": return !results.All(r => r);
                case "<xor": return results.Count(r => r) == 1;
                default: return results.All(r => r);
            }
        }

        private static bool MatchCode(Entity entity, TypedValue value)
        {
            string text = Convert.ToString(value.Value);
            switch (value.TypeCode)
            {
                case (short)DxfCode.Start: return Wildcard(text, Runtime.RXClass.DxfNameOf(entity.GetType()));
                case (short)DxfCode.LayerName: return Wildcard(text, entity.Layer);
                case (short)DxfCode.BlockName: return entity is BlockReference reference && Wildcard(text, reference.Name);
                case (short)DxfCode.Color: return entity.ColorIndex == Convert.ToInt32(value.Value);
                case (short)DxfCode.ExtendedDataRegAppName: return entity.GetXDataForApplication(text) != null;
                case (short)DxfCode.LinetypeName: return Wildcard(text, entity.Linetype);
                case (short)DxfCode.Visibility: return (entity.Visible ? 0 : 1) == Convert.ToInt32(value.Value);
                case (short)DxfCode.HasSubentities: return ((entity as BlockReference)?.AttributeCollection.Count > 0 ? 1 : 0) == Convert.ToInt32(value.Value);
                case (short)DxfCode.LayoutName: return Wildcard(text, (entity.OwnerId.Target as BlockTableRecord)?.LayoutId.Target is Layout layout ? layout.LayoutName : "");
                // Group codes not listed above pass every entity in this stub; in the host, such
                // codes still restrict the selection.
                default: return true;
            }
        }

        /// <summary>The host's wildcards: comma-separated patterns with * and ?; ~ negates.</summary>
        internal static bool Wildcard(string patterns, string value)
        {
            foreach (string raw in (patterns ?? "").Split(','))
            {
                string pattern = raw.Trim();
                bool negate = pattern.StartsWith("~", StringComparison.Ordinal);
                if (negate) pattern = pattern.Substring(1);
                string regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
                bool match = Regex.IsMatch(value ?? "", regex, RegexOptions.IgnoreCase);
                if (match != negate) return true;
            }
            return false;
        }
    }

    public enum SamplerStatus
    {
        OK = 0,
        NoChange = 1,
        Cancel = 2,
    }

    public class JigPromptOptions : PromptOptions
    {
        protected JigPromptOptions(string message) : base(message) { }
        public UserInputControls UserInputControls { get; set; }
        public CursorType Cursor { get; set; }
    }

    public enum CursorType
    {
        NotSet = 0,
        Crosshair = 1,
        RectangularCursor = 2,
        RubberBand = 3,
        NoSpecialCursor = 4,
        Invisible = 5,
    }

    public class JigPromptPointOptions : JigPromptOptions
    {
        public JigPromptPointOptions() : base("") { }
        public JigPromptPointOptions(string message) : base(message) { }
        public JigPromptPointOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords) { SetMessageAndKeywords(messageAndKeywords, globalKeywords); }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    public class JigPromptAngleOptions : JigPromptOptions
    {
        public JigPromptAngleOptions(string message) : base(message) { }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    /// <summary>What a jig's Sampler asks for; the answers come from the host's command input.</summary>
    public class JigPrompts
    {
        private readonly Editor m_editor;
        internal JigPrompts(Editor editor) { m_editor = editor; }

        /// <summary>The answer to the last question, which Editor.Drag reports when the sampler gives up.</summary>
        internal PromptResult LastResult { get; private set; }

        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            PromptPointResult result = Acquire(options);
            LastResult = result;
            return result;
        }

        private PromptPointResult Acquire(JigPromptPointOptions options)
        {
            var point = new PromptPointOptions(options.Message) { BasePoint = options.BasePoint, UseBasePoint = options.UseBasePoint };
            foreach (Keyword keyword in options.Keywords) point.Keywords.Add(keyword.GlobalName, keyword.LocalName, keyword.DisplayName);
            // NullResponseAccepted is the only input control carried over here, and the Cursor
            // setting is not used; the host honours the other controls and the cursor type while
            // dragging.
            point.AllowNone = (options.UserInputControls & UserInputControls.NullResponseAccepted) != 0;
            return m_editor.GetPoint(point);
        }

        public PromptPointResult AcquirePoint(string message) => AcquirePoint(new JigPromptPointOptions(message));

        public PromptDoubleResult AcquireAngle(JigPromptAngleOptions options)
        {
            // This stub asks for a typed number, which it reads as degrees and converts to radians
            // (90 gives about 1.5708). The options' base point and keywords are not passed on, so
            // there is no rubber band from the base point as there is in the host.
            PromptDoubleResult result = m_editor.GetDouble(new PromptDoubleOptions(options.Message));
            LastResult = result;
            return new PromptDoubleResult(result.Status, result.StringResult, result.Value * Math.PI / 180);
        }
    }

    public abstract class Jig
    {
        protected abstract SamplerStatus Sampler(JigPrompts prompts);
        internal SamplerStatus RunSampler(JigPrompts prompts) => Sampler(prompts);
        internal abstract bool RunUpdate();
    }

    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity entity) { Entity = entity; }
        protected Entity Entity { get; }
        public Entity GetEntity() => Entity;
        protected abstract bool Update();
        internal override bool RunUpdate() => Update();
    }

    public abstract class DrawJig : Jig
    {
        protected abstract bool WorldDraw(GraphicsInterface.WorldDraw draw);
        internal override bool RunUpdate() => true;
    }

    public class EditorUserInteraction : IDisposable
    {
        public void End() { }
        public void Dispose() { }
    }
}
