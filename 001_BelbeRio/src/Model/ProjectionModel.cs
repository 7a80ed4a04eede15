/*
 * Plain data holder for one coordinate-system definition: identifiers, text forms and metadata.
 * Its Parameters list starts empty, so callers can add to it without a null check.
 */
using System.Collections.Generic;

namespace BelbeRio.Model
{
    public class ProjectionModel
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

        public List<ProjectionParaModel> Parameters { get; set; } = new List<ProjectionParaModel>();
    }
}
