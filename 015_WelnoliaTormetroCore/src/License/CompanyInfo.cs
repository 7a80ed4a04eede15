/*
 * Holds a company's credit code and name for a License; ToString gives the bracketed text that
 * License.ToString embeds, so it feeds the license hash.
 */
namespace Welnolia.Tormetro.Core.License
{
    class CompanyInfo
    {
        /// <summary>
        /// 信用代码
        /// </summary>
        public string creditCode
        {
            get; set;
        }

        /// <summary>
        /// 单位名称
        /// </summary>
        public string name
        {
            get; set;
        }

        public override string ToString()
        {
            return string.Format("[creditCode={0},name={1}]", creditCode, name);
        }
    }
}
