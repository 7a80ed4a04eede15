/*
 * Singleton for the WMS service type: a private constructor with one shared Instance and the name
 * "WMS". The default version is 1.3.0, the last of the four listed versions, and two sample URLs
 * are offered for display.
 */
using System.Collections.Generic;

namespace BelbeRio.Model
{
    public class WMSType : IServicesType
    {
        private WMSType()
        {
        }

        public static IServicesType Instance = new WMSType();

        public string GetName()
        {
            return "WMS";
        }

        public string GetDefaultVersion()
        {
            return "1.3.0";
        }

        public IList<string> GetVersionList()
        {
            return new List<string> { "1.0.0", "1.1.0", "1.1.1", "1.3.0" };
        }

        public IList<string> GetExampleUrlList()
        {
            return new List<string>{@"http://www.myserver.com/arcgis/services mymap MapServer wMSServer?",
            "http://www.example.com/servlet/com.esri.wms.Esrimap?ServiceName =Name&"};
        }
    }
}
