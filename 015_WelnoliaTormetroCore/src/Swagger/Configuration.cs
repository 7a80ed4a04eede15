namespace Welnolia.Tormetro.IO.Swagger.Client
{
    /// <summary>
    ///     HTTP 客户端设置(ApiCall 使用)
    /// </summary>
    internal class Configuration
    {
        public string BasePath { get; set; } = "http://localhost";

        /// <summary>
        ///     连接超时(毫秒)
        /// </summary>
        public int Timeout { get; set; } = 100000;

        /// <summary>
        ///     读写超时(毫秒)
        /// </summary>
        public int ReadWriteTimeout { get; set; } = 100000;

        public string UserAgent { get; set; }
    }
}
