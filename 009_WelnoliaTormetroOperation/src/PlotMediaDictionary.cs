/*
 * Declares PlotMediaDictionary, a class with only an empty parameterless constructor.
 */
namespace Welnolia.Tormetro.Operation
{
    class PlotMediaDictionary
    {
        #region 构造函数
        public PlotMediaDictionary()
        {

        }
        #endregion 构造函数
    }
}
