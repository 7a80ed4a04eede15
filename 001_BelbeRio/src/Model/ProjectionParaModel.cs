/*
 * Holds one named numeric projection parameter together with its Wkid; ParaName starts null and
 * ParaValue starts at zero.
 */
namespace BelbeRio.Model
{
    public class ProjectionParaModel
    {

        public int Wkid { get; set; }

        private string paraName = null;

        public string ParaName { get { return paraName; } set { paraName = value; } } 

        private double paraValue = 0;

        public double ParaValue { get { return paraValue; } set { paraValue = value; } } 
    }
}
