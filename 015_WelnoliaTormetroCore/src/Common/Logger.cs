/*
 * Gives every caller one shared log4net logger and lets start-up load a configuration file; until
 * Configure succeeds, log4net stays unconfigured.
 */
using System.IO;
using log4net;
using log4net.Config;

namespace Welnolia.Tormetro.Core.Common
{
    /// <summary>
    ///     日志(log4net)；Configure 读取插件旁的 log.config，未配置前日志不输出
    /// </summary>
    internal static class Logger
    {
        private static readonly ILog _default = LogManager.GetLogger(typeof(Logger));

        public static ILog Default
        {
            get { return _default; }
        }

        /// <summary>
        ///     按配置文件配置日志并监视其修改；文件不存在时保持未配置
        /// </summary>
        public static void Configure(string configFile)
        {
            if (string.IsNullOrEmpty(configFile) || !File.Exists(configFile))
            {
                return;
            }
            // ConfigureAndWatch reloads the settings when the file changes, so logging can be
            // adjusted without restarting the host.
            XmlConfigurator.ConfigureAndWatch(LogManager.GetRepository(typeof(Logger).Assembly), new FileInfo(configFile));
        }
    }
}
