namespace Welnolia.Tormetro.Core.Install
{
    /// <summary>
    /// Values follow declaration order, x86 being zero.
    /// </summary>
    internal enum AcadBit
    {
        x86,
        x64
    }

    /// <summary>
    /// One member name is written in Chinese characters, which is valid in C#; renaming it changes
    /// any text saved by name.
    /// </summary>
    internal enum CadCompany
    {
        /// <summary>
        /// autocad
        /// </summary>
        AutoCad,
        /// <summary>
        /// 浩辰CAD
        /// </summary>
        浩辰CAD,
        /// <summary>
        /// 中望CAD
        /// </summary>
        ZWCAD
    }
}
