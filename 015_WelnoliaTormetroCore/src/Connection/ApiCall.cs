/*
 * Wraps a generated Swagger ApiClient for one base URL and sends raw HTTP requests through it. The
 * constructor fixes the timeouts, base path and user agent, and can bypass the system proxy.
 * CallApi puts parameters in the query string for GET and HEAD and encodes them into the body
 * otherwise; PostJson sends a ready-made JSON string. Null parameter dictionaries are treated as
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using Welnolia.Tormetro.Core.App;
using System.Linq;
using Welnolia.Tormetro.IO.Swagger.Client;
using RestSharp;

namespace Welnolia.Tormetro.Core.Connection
{
    internal class ApiCall
    {
        private ApiClient _apiClient;

        public ApiClient ApiClient
        {
            get => _apiClient;
        }

        /// <summary>
        /// timeout is in milliseconds and applies both to the whole request and to each read or
        /// write; the default is 10 seconds.
        /// </summary>
        public ApiCall(string url, bool direct = false, int timeout = 10 * 1000)
        {
            var config = new Configuration();
            config.Timeout = timeout;
            config.ReadWriteTimeout = timeout;
            config.BasePath = url;
            config.UserAgent = AppHelper.GetFullVersion();
            _apiClient = new ApiClient(config);
            // An empty WebProxy has no address, so with direct set, requests skip any
            // system-configured proxy.
            if (direct)
            {
                _apiClient.RestClient.Proxy = new System.Net.WebProxy();
            }
        }

        /// <summary>
        /// The result is cast with as, so a response that is not an IRestResponse comes back as
        /// null. contentType picks the body encoding: anything containing "json" gets a JSON
        /// object, everything else a form-encoded string.
        /// </summary>
        public IRestResponse CallApi(string path, Method method, Dictionary<string, string> queryParams,
                                     Dictionary<string, string> headerParams, string contentType = "application/x-www-form-urlencoded")
        {
            Dictionary<string, string> queryParams2 = queryParams == null ? new Dictionary<string, string>() : queryParams;
            // GET and HEAD carry parameters only in the URL with an empty body; other methods send
            // no query parameters and put all of them in the body.
            Dictionary<string, string> urlParams = (method == Method.GET || method == Method.HEAD ? queryParams2 : new Dictionary<string, string>());
            byte[] body = (method == Method.GET || method == Method.HEAD ? new byte[0] : URLEncoding(queryParams2, contentType));
            Dictionary<string, string> headerParams2 = headerParams == null ? new Dictionary<string, string>() : headerParams;
            var started = DateTime.Now;
            var response = _apiClient.CallApi(path, method, urlParams.ToList(), body,
                                              headerParams2, new Dictionary<string, string>(),
                                              new Dictionary<string, FileParameter>(),
                                              new Dictionary<string, string>(), contentType) as IRestResponse;
            var ended = DateTime.Now;
            return response;
        }

        /// <summary>
        /// json is sent unchanged as UTF-8 bytes with a JSON content type and no query parameters.
        /// </summary>
        public IRestResponse PostJson(string path, string json, Dictionary<string, string> headerParams)
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            Dictionary<string, string> headerParams2 = headerParams == null ? new Dictionary<string, string>() : headerParams;
            var started = DateTime.Now;
            var response = _apiClient.CallApi(path, Method.POST, new Dictionary<string, string>().ToList(), bytes,
                                              headerParams2, new Dictionary<string, string>(),
                                              new Dictionary<string, FileParameter>(),
                                              new Dictionary<string, string>(), "application/json;charset=UTF-8") as IRestResponse;
            var ended = DateTime.Now;
            return response;
        }

        /// <summary>
        /// Form example: {a: "1 2", b: "x"} gives "a=1+2&amp;b=x"; only values are URL-encoded, and
        /// keys go in as given. With no parameters the body is "{}" for JSON and empty for forms.
        /// </summary>
        private static byte[] URLEncoding(IDictionary<string, string> parameters, string contentType)
        {
            if (contentType.Contains("json"))
            {
                var o = new JObject();
                if (parameters != null && parameters.Count > 0)
                {
                    foreach (var kv in parameters)
                    {
                        o.Add(kv.Key, kv.Value);
                    }
                }
                return Encoding.UTF8.GetBytes(o.ToString(Newtonsoft.Json.Formatting.Indented));
            }
            else
            {
                var urlString = new StringBuilder();
                if (parameters != null && parameters.Count > 0)
                {
                    foreach (var kv in parameters)
                    {
                        urlString.AppendFormat("{0}={1}&", kv.Key, HttpUtility.UrlEncode(kv.Value));
                    }
                    // Drops the trailing & left by the last pair.
                    urlString.Remove(urlString.Length - 1, 1);
                }
                return Encoding.UTF8.GetBytes(urlString.ToString());
            }
        }
    }
}
