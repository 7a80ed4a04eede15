/*
 * Forwards REST calls from this process to a separate proxy helper executable and turns the
 * helper's answers back into RestSharp responses. On the main path, the helper is started with
 * this process id and a fresh channel id. A background thread then attaches to it over an IPC
 * remoting channel, and call passes an RSA-encrypted, serialized ProxyRequest through the remote
 * GetData method. Inside the helper, StartService registers ProxyServiceRef on a port named from
 * the same host name, parent id and channel id, and ProxyServiceRef makes the real HTTP call and
 * returns an encrypted ProxyResponse. CallViaStandardIo instead runs the helper once with --stdio,
 * exchanging one encrypted line each way under a single deadline, and both sides reject payloads
 * stamped more than 60 seconds earlier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Connection;
using RestSharp;

namespace Welnolia.Tormetro.Core.Proxy
{
    /// <summary>
    /// Client-side holder of the helper connection: StartProxyProcess sets processId and channelId
    /// and launches the attach thread that fills service, and call and GetService read them.
    /// </summary>
    internal class ProxyServiceWrap
    {
        #region 属性
        // 代理服务的主机名
        public const string HostName = "Welnolia.Tormetro.Proxy";
        // 代理服务的名称
        private const string ServiceName = "ServiceManager.remoting";
        // 私钥
        public const string PrivateKey = "YOUR_RSA_PRIVATE_KEY_XML";
        // 公钥
        public const string PublicKey = "<RSAKeyValue><Modulus>ux9rKBM9QdPWDnPAMVl+Fu+MHpjgDwyFCTzL4dJ9uuHT+CiduV+7Sn6/h8TH9pptjHFuEYNWBc1V6KZIprG2WZnziGEEz5sMau4KrP+FyTeTGQxs0v7FaW3BxYn2W+oyPIu0t7QZ/J0uhXSF7gQ4asB2rdQC9MijK9IvANGrV00=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        /// <summary>
        /// Remote proxy to the helper's ProxyServiceRef, where null means not connected; the attach
        /// thread writes it, and call clears it after a RemotingException so the next call
        /// relaunches the helper.
        /// </summary>
        private IDataObject service = null;
        /// <summary>
        /// Id of this process, passed to the helper and reused in the IPC URL; stays zero until
        /// StartProxyProcess runs.
        /// </summary>
        private int processId = 0;
        /// <summary>
        /// Attach thread created by StartProxyProcess; call joins it to wait for the connection
        /// attempt to finish.
        /// </summary>
        private Thread connectThread = null;
        /// <summary>
        /// Guid in "N" format (32 hex digits), regenerated on each launch so every helper gets its
        /// own port name.
        /// </summary>
        private string channelId = "";

        public bool Connected => service != null;
        #endregion

        /// <summary>
        /// Returns before any connection exists, because attaching happens later on connectThread;
        /// callers must join that thread, as call does.
        /// </summary>
        public void Connect()
        {
            StartProxyProcess();
        }

        /// <summary>
        /// If not connected, launches a helper unless an attach attempt is still running, then
        /// blocks until that attempt ends (at least the 2-second delay plus the remote probe). A
        /// missing connection, a failure or a stale reply all produce a RestResponse with status
        /// code 0 and ResponseStatus 0 (None) instead of an exception.
        /// </summary>
        public IRestResponse call(string path, Method method, Dictionary<string, string> queryParams, Dictionary<string, string> headerParams)
        {
            if (!Connected)
            {
                if (connectThread == null || !connectThread.IsAlive)
                {
                    Connect();
                }
                // When StartProxyProcess returned early because no executable exists,
                // connectThread is null or an older finished thread, and this returns at once.
                connectThread?.Join();
            }
            if (Connected)
            {
                try
                {
                    var wrap = new ProxyServiceWrap.ProxyRequest();
                    wrap.Path = path;
                    // The method travels as its enum name so the helper can Enum.Parse it back.
                    wrap.Method = Enum.GetName(typeof(Method), method);
                    wrap.QueryParams = queryParams;
                    wrap.HeaderParams = headerParams;
                    // ProxyServiceRef compares this stamp with its own clock and answers requests
                    // older than 60 seconds with an empty reply.
                    wrap.Timestamp = DateTime.Now;
                    // The remote call returns the encrypted string produced by
                    // ProxyServiceRef.GetData, and ToString recovers that string from the returned
                    // object.
                    var plainText = this.service.GetData(RSACryption.RSAEncrypt(PublicKey, wrap.SerializeObject()))?.ToString();
                    var responseStr = RSACryption.RSADecrypt(PrivateKey, plainText);
                    var response = responseStr.DeserializeObject<ProxyServiceWrap.ProxyResponse>();
                    // A reply stamped more than 60 seconds before local time falls through to the
                    // status-0 response below; for example, one stamped 61 seconds ago is dropped.
                    if ((DateTime.Now - response.Timestamp).TotalSeconds <= 60)
                    {
                        return ToRestResponse(response);
                    }
                }
                catch (System.Runtime.Remoting.RemotingException ee)
                {
                    // Clearing service makes Connected false, so the next call starts a new helper
                    // and attaches again.
                    service = null;
                    Logger.Default.Error("代理失败", ee);
                }
                catch (Exception ex)
                {
                    // Other failures, such as decryption or parse errors, keep the current
                    // connection.
                    Logger.Default.Error("代理失败", ex);
                }
            }
            var rsp = new RestResponse();
            rsp.StatusCode = (System.Net.HttpStatusCode)0;
            rsp.ResponseStatus = (ResponseStatus)0;
            return rsp;
        }

        /// <summary>
        /// Rebuilds a RestResponse from the string-typed ProxyResponse, parsing ResponseStatus and
        /// each header Type back from the enum names the helper wrote; a null or unknown name
        /// throws, which the callers' catch blocks turn into a failure response.
        /// </summary>
        private static RestResponse ToRestResponse(ProxyServiceWrap.ProxyResponse response)
        {
            var rsp = new RestResponse
            {
                Content = response.Content,
                ContentEncoding = response.ContentEncoding,
                ContentLength = response.ContentLength,
                ContentType = response.ContentType,
                ErrorMessage = response.ErrorMessage,
                RawBytes = response.RawBytes,
                ResponseStatus = (ResponseStatus)Enum.Parse(typeof(ResponseStatus), response.ResponseStatus),
                ResponseUri = response.ResponseUri,
                Server = response.Server,
                StatusCode = response.StatusCode,
                StatusDescription = response.StatusDescription
            };
            // Cookies and Headers are null when the helper had none, and the copy loops are then
            // skipped.
            if (response.Cookies != null)
            {
                foreach (var item in response.Cookies)
                {
                    rsp.Cookies.Add(item);
                }
            }
            if (response.Headers != null)
            {
                foreach (var item in response.Headers)
                {
                    rsp.Headers.Add(new Parameter(item.Name, item.Value, (ParameterType)Enum.Parse(typeof(ParameterType), item.Type))
                    {
                        ContentType = item.ContentType
                    });
                }
            }
            return rsp;
        }

        #region Standard IO fallback
        /// <summary>
        /// One-shot alternative to the IPC path: runs the helper with --stdio, writes one encrypted
        /// request line, reads all of standard output and decrypts it. timeout, in milliseconds,
        /// bounds the whole operation from file checks to process exit. Every failure is logged
        /// with only the elapsed time and exception type, and returned as status code 0 with a
        /// fixed message, TimedOut for timeouts and Error otherwise.
        /// </summary>
        internal IRestResponse CallViaStandardIo(
            string path,
            Method method,
            Dictionary<string, string> queryParams,
            Dictionary<string, string> headerParams,
            int timeout)
        {
            // Single clock that every deadline check subtracts from, so all steps share one
            // budget.
            var operationWatch = Stopwatch.StartNew();
            Process child = null;
            Thread ioThread = null;
            // Opened with FileShare.Read before CheckProxyExecutable and disposed only after the
            // child is gone, so in between the file cannot be opened for writing or deleted by
            // others.
            FileStream executable = null;
            var childStarted = false;
            var completed = false;
            // Monitor object paired with completed, so the I/O thread can wake the waiting caller.
            var gate = new object();
            string output = null;
            Exception ioFailure = null;
            try
            {
                // A zero or negative budget fails at once and is reported as TimedOut.
                if (timeout <= 0) throw new TimeoutException();
                // Same executable preference as StartProxyProcess: the Proxy40 file if it exists,
                // otherwise the plain one.
                var processPath = Path.Combine(PathHelper.Workspace, "Welnolia.Tormetro.Proxy40.exe");
                if (!File.Exists(processPath))
                {
                    processPath = Path.Combine(PathHelper.Workspace, "Welnolia.Tormetro.Proxy.exe");
                }
                // An absolute path makes the opened, checked and started file the same one,
                // whatever the current directory.
                processPath = Path.GetFullPath(processPath);
                executable = new FileStream(processPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                ProxyManager.Instance.CheckProxyExecutable(processPath);
                var wrap = new ProxyServiceWrap.ProxyRequest
                {
                    Path = path,
                    Method = Enum.GetName(typeof(Method), method),
                    QueryParams = queryParams,
                    HeaderParams = headerParams,
                    Timestamp = DateTime.Now
                };
                var input = RSACryption.RSAEncrypt(PublicKey, wrap.SerializeObject());
                // Requests over 1,048,576 characters are refused before any process starts.
                if (input.Length > 1024 * 1024) throw new InvalidDataException("备用请求过长");
                if (operationWatch.ElapsedMilliseconds >= timeout) throw new TimeoutException();
                child = new Process();
                // Shell execution is off because stream redirection requires it; the working
                // directory is the helper's own folder.
                child.StartInfo = new ProcessStartInfo(processPath, "--stdio")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    WorkingDirectory = Path.GetDirectoryName(processPath)
                };
                if (!child.Start()) throw new IOException("备用程序未启动");
                // Tells the finally block whether Kill and WaitForExit apply to a real process.
                childStarted = true;
                // Writes the request, then closes stdin so the helper sees end of input, then
                // reads stdout to end of stream. Running this on its own thread lets the caller
                // keep the deadline even if a read blocks, and any exception is kept in ioFailure
                // for the caller.
                ioThread = new Thread(() =>
                {
                    try
                    {
                        child.StandardInput.WriteLine(input);
                        child.StandardInput.Close();
                        var builder = new StringBuilder();
                        var buffer = new char[4096];
                        int read;
                        while ((read = child.StandardOutput.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // Example: with 1,046,000 characters already buffered, a
                            // 4,096-character read gives 1,050,096, which is over 1,048,576, so
                            // the read fails.
                            if (builder.Length + read > 1024 * 1024)
                                throw new InvalidDataException("备用响应过长");
                            builder.Append(buffer, 0, read);
                        }
                        output = builder.ToString();
                    }
                    catch (Exception ex) { ioFailure = ex; }
                    finally
                    {
                        // Runs on success and on failure alike, so the waiting caller is always
                        // woken.
                        lock (gate)
                        {
                            completed = true;
                            Monitor.PulseAll(gate);
                        }
                    }
                })
                {IsBackground = true};
                ioThread.Start();
                lock (gate)
                {
                    // The loop handles early wakeups, and the remaining time is recomputed on each
                    // pass; with timeout 5000 and 3200 ms elapsed, it waits at most 1800 ms.
                    while (!completed)
                    {
                        var remaining = timeout - (int)operationWatch.ElapsedMilliseconds;
                        if (remaining <= 0) throw new TimeoutException();
                        Monitor.Wait(gate, remaining);
                    }
                }
                // Read only after completed was seen under the lock, so the thread's writes to
                // ioFailure and output are visible here.
                if (ioFailure != null) throw new IOException("备用程序通信失败", ioFailure);
                // End of stdout does not mean the process has exited, so the exit is awaited with
                // whatever budget is left.
                var processLimit = timeout - (int)operationWatch.ElapsedMilliseconds;
                if (processLimit <= 0 || !child.WaitForExit(processLimit)) throw new TimeoutException();
                if (child.ExitCode != 0) throw new IOException("备用程序异常退出");
                if (string.IsNullOrEmpty(output)) throw new InvalidDataException("备用响应为空");
                // The helper must write exactly one line: trailing CR and LF are trimmed, and any
                // remaining line break, space or tab rejects the output.
                var ciphertext = output.TrimEnd('\r', '\n');
                if (ciphertext.Length == 0 || ciphertext.IndexOfAny(new[] { '\r', '\n', ' ', '\t' }) >= 0)
                    throw new InvalidDataException("备用响应格式错误");
                var responseStr = RSACryption.RSADecrypt(PrivateKey, ciphertext);
                var response = responseStr.DeserializeObject<ProxyServiceWrap.ProxyResponse>();
                // A null object or a stamp more than 60 seconds old counts as expired.
                if (response == null || (DateTime.Now - response.Timestamp).TotalSeconds > 60)
                    throw new InvalidDataException("备用响应已过期");
                return ToRestResponse(response);
            }
            catch (Exception ex)
            {
                Logger.Default.ErrorFormat(
                    "备用登录通道失败；耗时={0}ms；异常类型={1}",
                    operationWatch.ElapsedMilliseconds,
                    ex.GetType().FullName);
                var rsp = new RestResponse();
                rsp.StatusCode = 0;
                // Any TimeoutException counts here, whether from the initial check, the I/O wait
                // or the exit wait.
                rsp.ResponseStatus = ex is TimeoutException
                    ? ResponseStatus.TimedOut
                    : ResponseStatus.Error;
                rsp.ErrorMessage = "备用登录通道不可用";
                return rsp;
            }
            finally
            {
                // Cleanup kills a child that is still running, waits up to 1 s for its exit and up
                // to 1 s for the I/O thread. Each step only logs its own errors, so later steps
                // and the disposals still run.
                if (child != null)
                {
                    try
                    {
                        if (childStarted && !child.HasExited) child.Kill();
                    }
                    catch (Exception ex)
                    {
                        Logger.Default.ErrorFormat("备用程序停止失败：{0}", ex.GetType().FullName);
                    }

                    try
                    {
                        if (childStarted && !child.WaitForExit(1000))
                            Logger.Default.Error("备用程序未在清理期限内退出");
                    }
                    catch (Exception ex)
                    {
                        Logger.Default.ErrorFormat("备用程序退出检查失败：{0}", ex.GetType().FullName);
                    }

                    // True only when the thread exists, is still alive and does not end within
                    // 1000 ms.
                    if (!(ioThread == null || !ioThread.IsAlive || ioThread.Join(1000)))
                        Logger.Default.Error("备用程序通信线程未在清理期限内结束");
                    child.Dispose();
                }
                // The executable handle is released last, after the child has been stopped.
                if (executable != null) executable.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// Launches the helper through the shell with arguments "&lt;this pid&gt; &lt;channel
        /// id&gt;", then starts a thread that waits 2 seconds before attaching through GetService.
        /// If the helper is not ready by then, service stays null and the next call launches
        /// another helper. Exceptions are logged and leave service unchanged.
        /// </summary>
        private void StartProxyProcess()
        {
            try
            {
                var fileName = System.IO.Path.Combine(Common.PathHelper.Workspace, "Welnolia.Tormetro.Proxy40.exe");
                if (!System.IO.File.Exists(fileName))
                {
                    fileName = System.IO.Path.Combine(Common.PathHelper.Workspace, "Welnolia.Tormetro.Proxy.exe");
                }
                if (!System.IO.File.Exists(fileName))
                {
                    Logger.Default.ErrorFormat("找不到代理程序：{0}", fileName);
                    return;
                }
                // processId and channelId must match the values StartService combines into the
                // helper's port name, or GetService cannot reach it.
                processId = Process.GetCurrentProcess().Id;
                channelId = Guid.NewGuid().ToString("N");
                var arguments = $"{processId} {channelId}";
                Process.Start(new ProcessStartInfo(fileName, arguments)
                {
                    UseShellExecute = true,
                    WorkingDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(GetType()).Location),
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                });
                connectThread = new Thread(obj =>
                {
                    // A fixed delay with no retry gives the helper time to register its channel.
                    Thread.Sleep(2000);
                    try
                    {
                        // Any attach failure is swallowed here, and service stays null.
                        service = GetService(obj.ToString());
                    }
                    catch (Exception)
                    {
                    }
                });
                connectThread.Start(channelId);
            }
            catch (System.Exception ex)
            {
                Logger.Default.Error("启动代理失败", ex);
            }
        }

        #region IPC通道
        private IDataObject GetService(string channelId)
        {
            try
            {
                var remote_service = (IDataObject)Activator.GetObject(typeof(IDataObject), $"Ipc://{HostName}.{processId}.{channelId}/{ServiceName}");
                if (remote_service.GetDataPresent(""))
                {
                    return remote_service;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Runs inside the helper. The port name must equal the client's URL host, authorizedGroup
        /// limits connections to the current Windows account, and exclusiveAddressUse makes
        /// registration fail if the port already exists. Returns false after logging when
        /// registration throws.
        /// </summary>
        internal static bool StartService(int parentProcessId, string channelId)
        {
            try
            {
                IDictionary properties = new Hashtable();
                properties["portName"] = $"{HostName}.{parentProcessId}.{channelId}";
                properties["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;
                properties["exclusiveAddressUse"] = true;
                // TypeFilterLevel.Low limits which types the binary formatter will deserialize
                // from incoming calls.
                var serverProvider = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Low };
                ChannelServices.RegisterChannel(new IpcChannel(properties, null, serverProvider), false);
                // Singleton mode means one ProxyServiceRef instance answers every call.
                System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownServiceType(typeof(ProxyServiceRef), ServiceName, System.Runtime.Remoting.WellKnownObjectMode.Singleton);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Default.Error("启动代理服务失败", ex);
            }
            return false;
        }
        #endregion
        /// <summary>
        /// Timestamp is set by the sender and checked against the receiver's clock with a 60-second
        /// limit.
        /// </summary>
        internal class BaseParams
        {
            public DateTime Timestamp { get; set; }
        }
        internal class ProxyRequest : BaseParams
        {
            public string Path { get; set; }
            /// <summary>
            /// Holds the RestSharp Method enum name, parsed back by ProxyServiceRef.
            /// </summary>
            public string Method { get; set; }
            public Dictionary<string, string> QueryParams { get; set; }
            public Dictionary<string, string> HeaderParams { get; set; }
        }

        internal class ProxyResponse : BaseParams
        {
            public string ContentType { get; set; }
            public long ContentLength { get; set; }
            public string ContentEncoding { get; set; }
            public string Content { get; set; }
            public HttpStatusCode StatusCode { get; set; }
            public string StatusDescription { get; set; }
            public byte[] RawBytes { get; set; }
            public Uri ResponseUri { get; set; }
            public string Server { get; set; }
            public List<RestResponseCookie> Cookies { get; protected internal set; }
            public List<ProxyParameter> Headers { get; protected internal set; }
            /// <summary>
            /// Enum name of RestSharp ResponseStatus, parsed back by ToRestResponse.
            /// </summary>
            public string ResponseStatus { get; set; }
            public string ErrorMessage { get; set; }
        }
        /// <summary>
        /// Serializable header carrier in which Type holds a ParameterType name; ToString renders
        /// "Name=Value".
        /// </summary>
        [Serializable]
        public class ProxyParameter
        {
            public string Name { get; set; }
            public object Value { get; set; }
            public string Type { get; set; }
            public string ContentType { get; set; }
            public override string ToString()
            {
                return $"{Name}={Value}";
            }
        }
    }
    /// <summary>
    /// 代理中介程序提供的服务
    /// </summary>
    public class ProxyServiceRef : MarshalByRefObject, IDataObject
    {
        /// <summary>
        /// format carries the encrypted request, not a format name. A request older than 60 seconds
        /// gets a reply with ResponseStatus "None" and no Timestamp; the default stamp then looks
        /// far older than 60 seconds to the client, which discards it too. Otherwise the real call
        /// goes through ApiCall against ProxyManager.ServiceUrl with a form-encoded content type.
        /// </summary>
        public object GetData(string format)
        {
            var request = RSACryption.RSADecrypt(ProxyServiceWrap.PrivateKey, format).DeserializeObject<ProxyServiceWrap.ProxyRequest>();
            ProxyServiceWrap.ProxyResponse wrap;
            var timeSpan = DateTime.Now - request.Timestamp;
            if (timeSpan.TotalSeconds > 60)
            {
                wrap = new ProxyServiceWrap.ProxyResponse
                {
                    ResponseStatus = "None",
                    StatusCode = 0
                };
            }
            else
            {
                var client = new ApiCall(ProxyManager.ServiceUrl, false, 10000);
                var response = client.CallApi(request.Path, (Method)Enum.Parse(typeof(Method), request.Method), request.QueryParams, request.HeaderParams, "application/x-www-form-urlencoded");
                wrap = new ProxyServiceWrap.ProxyResponse
                {
                    Content = response.Content,
                    ContentEncoding = response.ContentEncoding,
                    ContentLength = response.ContentLength,
                    ContentType = response.ContentType,
                    Cookies = response.Cookies == null ? null : new List<RestResponseCookie>(response.Cookies),
                    ErrorMessage = response.ErrorMessage,
                    RawBytes = response.RawBytes,
                    ResponseStatus = Enum.GetName(typeof(ResponseStatus), response.ResponseStatus),
                    ResponseUri = response.ResponseUri,
                    Server = response.Server,
                    StatusCode = response.StatusCode,
                    StatusDescription = response.StatusDescription,
                    Timestamp = DateTime.Now
                };
                // Each header is copied into a ProxyParameter whose Type is the ParameterType
                // name.
                if (response.Headers != null)
                {
                    wrap.Headers = new List<ProxyServiceWrap.ProxyParameter>();
                    foreach (var item in response.Headers)
                    {
                        wrap.Headers.Add(new ProxyServiceWrap.ProxyParameter()
                        {
                            ContentType = item.ContentType,
                            Name = item.Name,
                            Value = item.Value,
                            Type = Enum.GetName(typeof(ParameterType), item.Type)
                        });
                    }
                }
            }
            // Encrypted with the same key pair the client decrypts with.
            return RSACryption.RSAEncrypt(ProxyServiceWrap.PublicKey, wrap.SerializeObject()); ;
        }

        /// <summary>
        /// Always true, so GetService uses it purely as a reachability probe.
        /// </summary>
        public bool GetDataPresent(string format)
        {
            return true;
        }

        /// <summary>
        /// Of the IDataObject members, only GetData(string) and GetDataPresent(string) are used
        /// here; the rest throw.
        /// </summary>
        public bool GetDataPresent(string format, bool autoConvert)
        {
            throw new NotSupportedException();
        }

        public bool GetDataPresent(Type format)
        {
            throw new NotSupportedException();
        }

        public object GetData(string format, bool autoConvert)
        {
            throw new NotSupportedException();
        }

        public object GetData(Type format)
        {
            throw new NotSupportedException();
        }

        public string[] GetFormats(bool autoConvert)
        {
            throw new NotSupportedException();
        }

        public string[] GetFormats()
        {
            throw new NotSupportedException();
        }

        public void SetData(string format, bool autoConvert, object data)
        {
            throw new NotSupportedException();
        }

        public void SetData(string format, object data)
        {
            throw new NotSupportedException();
        }

        public void SetData(Type format, object data)
        {
            throw new NotSupportedException();
        }

        public void SetData(object data)
        {
            throw new NotSupportedException();
        }
    }
}
