namespace Welnolia.Tormetro.Core.Async
{
    /// <summary>
    ///     异步日志等级，数值越大记录越详细；默认值 Error 不记录调试信息
    /// </summary>
    internal enum AsyncLogLevel
    {
        Error = 0,
        Warn = 1,
        Info = 2,
        Debug = 3
    }
}
