/*
 * A segment between two points that Json.NET writes under the short keys S and E.
 */
using Newtonsoft.Json;

namespace Welnolia.Tormetro.Core.Geometry
{
    class Line3D
    {
        [JsonProperty("S")]
        public Point3D Start
        {
            get;
            set;
        }
        [JsonProperty("E")]
        public Point3D End
        {
            get;
            set;
        }
    }
}
