/*
 * Maps a name to the WMS or WMTS singleton by exact, case-sensitive match against GetName. Any
 * other string, including null, returns null.
 */
namespace BelbeRio.Model
{
    public class ServicesTypeEnum
    {
        public static IServicesType WMS = WMSType.Instance;
        public static IServicesType WMTS = WMTSType.Instance;

        public static IServicesType Get(string type)
        {
            if (type == WMS.GetName())
            {
                return WMS;
            }
            else if (type == WMTS.GetName())
            {
                return WMTS;
            }

            return null;
        }
    }
}
