/*
 * Singleton for the WMTS service type: a shared Instance behind a private constructor and the name
 * "WMTS". It lists one version, 1.0.0, which is also the default, plus two sample URLs; each list
 * call builds a new list.
 */
using System.Collections.Generic;

namespace BelbeRio.Model
{
    public class WMTSType : IServicesType
    {
        private WMTSType()
        {
        }

        public static IServicesType Instance = new WMTSType();

        public string GetName()
        {
            return "WMTS";
        }

        public string GetDefaultVersion()
        {
            return "1.0.0";
        }

        public IList<string> GetVersionList()
        {
            return new List<string> { "1.0.0" };
        }

        public IList<string> GetExampleUrlList()
        {
            return new List<string>{@"http://myserver/arcgis/rest/services/mymap/MapServer WMTS/1.0.0/WMTSCapabilities.xml",
            "http://www.myserver.com/maps.cgi?"};
        }
    }
}
