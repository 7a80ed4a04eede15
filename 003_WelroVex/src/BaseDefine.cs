/*
 * Declares shared enums with fixed integer values, Platform starting at one and the others at
 * zero.
 */
namespace WelroVex
{
    public enum Platform
    {
        Platform32 = 1, // 32X86
        Platform64 = 2, //64X64
    }

    public enum WhoStartup
    {
        kClickNativeExe = 0,
        kShortcut = 1, 
        kZwcad = 2,
    }

    public enum eLCCResult
    {
        LocalWin = 00,
        /// <summary>
        /// Implicit values follow on from zero: CloudWin is 1, NotSure is 4.
        /// </summary>
        CloudWin,
        CloudBroken,
        DrawGame,
        NotSure,
    }

}
