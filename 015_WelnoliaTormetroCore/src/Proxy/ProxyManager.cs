/*
 * Sends requests through a proxy executable kept in the workspace. call refuses to send unless
 * Start has run and one of two executable names exists. While the wrapper is not connected, call
 * first runs the ValidateExecutable callback on that file. It then tries the wrapper's normal call
 * and retries over standard input/output when that yields status code 0. Refusals and validation
 * failures come back as a status-0 error response, not as exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RestSharp;
using Welnolia.Tormetro.Core.Common;

namespace Welnolia.Tormetro.Core.Proxy
{
    /// <summary>
    ///     登录服务请求经代理程序(Welnolia.Tormetro.Proxy[40].exe)转发：先走IPC通道，不通时走标准输入输出。
    ///     代理程序须先通过 ValidateExecutable(版权校验)；没有代理程序时请求返回状态码0(未连接)
    /// </summary>
    internal sealed class ProxyManager
    {
        public static readonly ProxyManager Instance = new ProxyManager();

        /// <summary>
        /// 10 * 1000 = 10000, passed as the timeout of the standard input/output fallback.
        /// </summary>
        private const int StandardIoTimeout = 10 * 1000;
        private readonly ProxyServiceWrap _wrap = new ProxyServiceWrap();

        private ProxyManager()
        {
        }

        /// <summary>
        ///     登录服务地址；由环境变量 TORMETRO_SERVICE_URL 设置，默认本机
        /// </summary>
        public static string ServiceUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("TORMETRO_SERVICE_URL");
                // An unset or empty variable falls back to the built-in default.
                return string.IsNullOrEmpty(url) ? "http://127.0.0.1:8089" : url;
            }
        }

        /// <summary>
        ///     校验代理程序文件，校验不通过时抛出
        /// </summary>
        public Action<string> ValidateExecutable { get; set; }

        public bool Started { get; private set; }

        public void Start()
        {
            // Only sets the flag that call checks; nothing is launched here.
            Started = true;
        }

        /// <summary>
        ///     未设置校验(版权校验尚未通过)的代理程序不允许启动
        /// </summary>
        public void CheckProxyExecutable(string fileName)
        {
            var validate = ValidateExecutable;
            if (validate == null)
            {
                // With no callback set, validation always fails, so call cannot send anything
                // while the wrapper is unconnected until a validator is assigned.
                throw new InvalidOperationException("代理程序尚未通过校验：" + fileName);
            }
            validate(fileName);
        }

        public IRestResponse call(string path, Method method, Dictionary<string, string> queryParams,
            Dictionary<string, string> headerParams)
        {
            string executable = FindExecutable();
            // The executable is looked up on every call, so adding or removing the file takes
            // effect on the next request.
            if (!Started || executable == null)
            {
                Logger.Default.WarnFormat("代理不可用，未发送请求：{0}", path);
                return new RestResponse { StatusCode = 0, ResponseStatus = ResponseStatus.Error, ErrorMessage = "代理不可用" };
            }
            try
            {
                // Validation runs only while the wrapper reports no connection; once it is
                // connected, later calls skip it.
                if (!_wrap.Connected)
                {
                    CheckProxyExecutable(executable);
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("代理程序校验失败", ex);
                return new RestResponse { StatusCode = 0, ResponseStatus = ResponseStatus.Error, ErrorMessage = "代理程序校验失败" };
            }
            IRestResponse response = _wrap.call(path, method, queryParams, headerParams);
            if (response.StatusCode == 0)
            {
                // Status code 0 means the first channel gave no answer, so the same request is
                // repeated over standard input/output.
                response = _wrap.CallViaStandardIo(path, method, queryParams, headerParams, StandardIoTimeout);
            }
            return response;
        }

        private static string FindExecutable()
        {
            // The first name is tried before the second, so when both files exist the first is
            // used.
            foreach (var name in new[] { "Welnolia.Tormetro.Proxy40.exe", "Welnolia.Tormetro.Proxy.exe" })
            {
                var path = Path.Combine(PathHelper.Workspace, name);
                if (File.Exists(path)) return path;
            }
            return null;
        }
    }
}
