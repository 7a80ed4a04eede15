using System;

namespace Welnolia.Tormetro.Core.License
{
    /// <summary>
    /// 许可证
    /// </summary>
    class License
    {
        /// <summary>
        /// 版本 默认1
        /// </summary>
        public int version { get; set; } = 1;
        /// <summary>
        /// 流水号
        /// </summary>
        public String serialNumber { get; set; }
        /// <summary>
        /// 有效期开始时间
        /// </summary>
        public DateTime beginTime { get; set; }
        /// <summary>
        /// 有效期截止时间
        /// </summary>
        public DateTime endTime { get; set; }
        /// <summary>
        /// 发行时间
        /// </summary>
        public DateTime issuedTime { get; set; }

        /// <summary>
        /// 单位信息
        /// </summary>
        public CompanyInfo companyInfo { get; set; }

        /// <summary>
        /// 软件产品批号hash值
        /// </summary>
        public string applicationNoHash { get; set; }

        /// <summary>
        /// 许可摘要 根据version顺序拼接的MD5值
        /// </summary>
        public string hash { get; set; }

        public override string ToString()
        {
            // This exact text is MD5-hashed and compared with hash in LicenseManager.validLicense,
            // so the field order, the Ticks form of the times and the format must not change. hash
            // itself is left out. A null companyInfo throws here.
            return string.Format("[serialNumber={0},version={1},beginTime={2},endTime={3},issuedTime={4},companyInfo={5},applicationNoHash={6}]", serialNumber, version, beginTime.Ticks, endTime.Ticks, issuedTime.Ticks, companyInfo.ToString(), applicationNoHash);
        }
    }
}
