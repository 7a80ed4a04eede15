namespace Welnolia.Tormetro.Core.Login
{
    /// <summary>
    ///     登录状态(服务端 status 的取值)：0 已扫码等待确认，1 已登录，2 访客(未登录/失败)
    /// </summary>
    internal static class LoginStatus
    {
        public const int 状态_扫码登录 = 0;
        public const int 状态_已登录 = 1;
        public const int 状态_访客登录 = 2;

        public const int Waiting = 状态_扫码登录;
        public const int Success = 状态_已登录;
        public const int Fail = 状态_访客登录;
    }
}
