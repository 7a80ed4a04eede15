/*
 * Short constants, each set to zero or a distinct single bit from 1 up to 0x2000, so several can
 * be combined with bitwise OR and tested with bitwise AND.
 */
namespace Welnolia.Tormetro.Operation
{
    internal class Osmode
    {
        public const short None = 0;
        public const short END = 1;
        public const short MID = 2;
        public const short CEN = 4;
        public const short NOD = 8;
        public const short QUA = 0x10;
        public const short INT = 0x20;
        public const short INS = 0x40;
        public const short PER = 0x80;
        public const short TAN = 0x100;
        public const short NEA = 0x200;
        public const short CLEAN = 0x400;
        public const short APP = 0x800;
        public const short EXT = 0x1000;
        public const short PAR = 0x2000;
    }
}
