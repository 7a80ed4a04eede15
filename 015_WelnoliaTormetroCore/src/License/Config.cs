/*
 * Holds the license client settings that LicenseManager.start deserializes from the settings JSON
 * and checks before connecting.
 */
namespace Welnolia.Tormetro.Core.License
{
    /// <summary>
    /// 客户端配置类
    /// </summary>
    class Config
    {
        public string serverIp { get; set; }
        public int serverPort { get; set; }
        public string password { get; set; }
        public string applicationNoHash { get; set; }
    }
}
