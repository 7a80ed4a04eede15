/*
 * Returns the configuration-file directory reported by ZwGeoConfigFileManaged, unchanged.
 */
using ZwGeoManaged;

namespace BelbeRio.Model
{
    public class ResourceFilePath
    {
        public static string GetResourceFilePath()
        {
            return ZwGeoConfigFileManaged.GetConfigFileDir();
        }
    }
}
