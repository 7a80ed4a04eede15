/*
 * Plain record of one coordinate system: wkid and latestWkid numbers, plus macro, name, wkt, wkt2,
 * description, authority, version and deprecated, all held as strings.
 */
using Newtonsoft.Json;

namespace BelbeRio.Model
{
    public class CSAttributeModel
    {
        public int wkid { get; set; }
        public int latestWkid { get; set; }
        public string macro { get; set; }
        public string name { get; set; }
        public string wkt { get; set; }
        public string wkt2 { get; set; }
        public string description { get; set; }
        public string authority { get; set; }
        public string version { get; set; }
        public string deprecated { get; set; }
    }
}
