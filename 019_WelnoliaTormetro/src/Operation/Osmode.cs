namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// Object-snap bit flags; combine them with bitwise OR, for example END | MID | CEN gives 0x7.
    /// </summary>
    class Osmode
    {
        public const short None = 0x0;   // 无
        public const short END = 0x1;    // endpoint，capture to an endpoint of a line, arc, and so on.
        public const short MID = 0x2;    // midpoint, Capture to the midpoint of a line, arc, and so on.
        public const short CEN = 0x4;     // center, Capture to the center of an arc, a circle, and so on.
        public const short NOD = 0x8;     // node, Capture to a point object, a dimensional definition point, or a dimension text origin.
        public const short QUA = 0x10;    // quadrant, Capture to the quadrant point of an arc, a circle, and so on.
        public const short INT = 0x20;    // intersection, Capture to the intersection of line, arc, circle, and so on.
        public const short INS = 0x40;    // insert, Capture to the insertion point of text, a block, a shape, or an attribute.
        public const short PER = 0x80;    // perpendicular, capture to a point perpendicular to line, arc, and so on.
        public const short TAN = 0x100;    // tangent, Capture to a tangent to an arc, a circle, and so on.
        public const short NEA = 0x200;    // nearest, Capture to nearest point on line, arc, and so on.
        /// <summary>
        /// Unlike its neighbours this bit has no snap description here.
        /// </summary>
        public const short CLEAN = 0x400;
        public const short APP = 0x800;    // Apparent intersection, Capture to a point where line, arc, and so on, appear to cross, though they may not actually cross.
        public const short EXT = 0x1000;    // extension, Capture along an extension of a line or an arc.
        public const short PAR = 0x2000;    // parallel, draw a line parallel to another linear object. 
    }
}
