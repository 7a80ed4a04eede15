using System;

namespace Welnolia.Tormetro.Core.Login
{
    /// <summary>
    ///  通用返回对象
    /// </summary>
    /// <typeparam name="T"></typeparam>
    class RespVO<T>
    {
        /// <summary>
        ///  错误码： 0 表示成功，非 0 表示失败
        /// </summary>
        public int code { get; set; }
        /// <summary>
        /// 错误提示
        /// </summary>
        public string msg { get; set; }
        /// <summary>
        /// 返回结果
        /// </summary>
        public T data { get; set; }
    }

    /// <summary>
    /// 微信登录成功
    /// </summary>
    class WxLoginRespVO
    {
        /// <summary>
        /// 状态
        /// </summary>
        public int status { get; set; }
        /// <summary>
        /// 设备号
        /// </summary>
        public string deviceCode { get; set; }
        /// <summary>
        /// 微信用户标识
        /// </summary>
        public string userId { get; set; }
        /// <summary>
        /// 微信昵称
        /// </summary>
        public string nickname { get; set; }
        /// <summary>
        /// 微信头像
        /// </summary>
        public string headImgUrl { get; set; }
        /// <summary>
        /// 是否下线
        /// </summary>
        public bool offline { get; set; }
        /// <summary>
        /// 登录时间
        /// </summary>
        public DateTime loginTime { get; set; } = DateTime.Now;
    }

    /// <summary>
    /// 生成二维码相应
    /// </summary>
    class QrcodeRespVO
    {
        /// <summary>
        /// 二维码主键
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 微信二维码参数， 可忽略
        /// </summary>
        public string ticket { get; set; }
        /// <summary>
        /// 二维码过期时间
        /// </summary>
        public int expireSeconds { get; set; }
        /// <summary>
        /// 临时二维码链接， 忽略
        /// </summary>
        public string url { get; set; }
        /// <summary>
        /// 微信带logo的二维码展示链接
        /// </summary>
        public string showUrl { get; set; }
        /// <summary>
        /// 设备号， 后续用于查询登录接口
        /// </summary>
        public string deviceCode { get; set; }
        /// <summary>
        /// Not described in the reply comments; left as received.
        /// </summary>
        public int ticks { get; set; }
    }
}
